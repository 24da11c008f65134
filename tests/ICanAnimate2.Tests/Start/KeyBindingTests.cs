using System.Collections.Generic;
using System.Windows.Input;
using ICanAnimate2.View2;
using Xunit;

namespace ICanAnimate2.Tests.Start
{
    public class KeyBindingTests
    {
        [Fact]
        public void AStrokeRunsTheActionBoundToItsKeyAndExactModifiersWhileItMayFire()
        {
            var bindings = new KeyBindingSet();
            var fired = new List<string>();
            bool canFire = true;
            bindings.Add(Key.Z, ModifierKeys.Control, () => fired.Add("undo"));
            bindings.Add(Key.D3, () => fired.Add("capture"), () => canFire);

            Assert.True(bindings.KeyPressed(Key.Z, ModifierKeys.Control));
            Assert.False(bindings.KeyPressed(Key.Z, ModifierKeys.Control | ModifierKeys.Shift));
            Assert.False(bindings.KeyPressed(Key.Z, ModifierKeys.None));
            Assert.True(bindings.KeyPressed(Key.D3, ModifierKeys.None));
            canFire = false;
            Assert.False(bindings.KeyPressed(Key.D3, ModifierKeys.None));

            Assert.Equal(new[] { "undo", "capture" }, fired);
        }

        [Fact]
        public void AStateKeyReportsHeldOnPressWithAnyModifiersAndReleasedOnRelease()
        {
            var bindings = new KeyBindingSet();
            var states = new List<bool>();
            bindings.AddStateKey(Key.Q, held => states.Add(held));

            Assert.False(bindings.KeyPressed(Key.Q, ModifierKeys.Shift));
            bindings.KeyReleased(Key.Q);
            bindings.KeyReleased(Key.W);

            Assert.Equal(new[] { true, false }, states);
        }
    }
}
