/*
 * Maps key presses to actions. Ordinary bindings match the exact key and modifier combination and
 * run only when their guard returns true. State keys ignore modifiers and receive true on press
 * and false on release, so they can track a held key. One key may have both kinds, and its state
 * callback runs before the binding lookup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ICanAnimate2.View2
{
    public class KeyBindingSet
    {
        private Dictionary<KeyStroke, Tuple<Action, Func<bool>>> bindings = new Dictionary<KeyStroke, Tuple<Action, Func<bool>>>();
        private Dictionary<Key, Action<bool>> stateButtons = new Dictionary<Key, Action<bool>>();

        /// <summary>
        /// A key plus modifiers with value equality, so a freshly built stroke finds the stored
        /// dictionary entry.
        /// </summary>
        class KeyStroke
        {
            public Key Key { get; private set; }
            public ModifierKeys Modifiers { get; private set; }

            public KeyStroke(Key key, ModifierKeys modifiers)
            {
                this.Key = key;
                this.Modifiers = modifiers;
            }

            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is KeyStroke))
                    return false;
                var keyStroke = (KeyStroke)obj;
                return keyStroke.Key == Key && keyStroke.Modifiers == Modifiers;
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode() ^ Modifiers.GetHashCode();
            }

            public static implicit operator KeyStroke(Key key)
            {
                return new KeyStroke(key, ModifierKeys.None);
            }
        }

        public void Add(Key key, Action handler)
        {
            Add(key, handler, () => true);
        }

        public void Add(Key key, Action handler, Func<bool> canFire)
        {
            // Dictionary.Add throws if the same key and modifiers are already bound.
            bindings.Add(new KeyStroke(key, ModifierKeys.None), Tuple.Create<Action, Func<bool>>(handler, canFire));
        }

        public void Add(Key key, ModifierKeys modifiers, Action handler)
        {
            Add(key, modifiers, handler, () => true);
        }

        public void Add(Key key, ModifierKeys modifiers, Action handler, Func<bool> canFire)
        {
            bindings.Add(new KeyStroke(key, modifiers), Tuple.Create<Action, Func<bool>>(handler, canFire));
        }

        public void AddStateKey(Key key, Action<bool> stateChanged)
        {
            stateButtons.Add(key, stateChanged);
        }

        /// <summary>
        /// Returns true only when a matching binding's guard let it run; state key callbacks don't
        /// affect the result. Ctrl+Shift+V doesn't match a Ctrl+V binding, because the modifiers
        /// must be equal.
        /// </summary>
        public bool KeyPressed(Key key, ModifierKeys modifiers)
        {
            if (stateButtons.ContainsKey(key))
            {
                stateButtons[key](true);
            }

            Tuple<Action, Func<bool>> handler;
            if(bindings.TryGetValue(new KeyStroke(key, modifiers), out handler))
            {
                if (handler.Item2())
                {
                    handler.Item1();
                    return true;
                }
            }
            return false;
        }

        public void KeyReleased(Key key)
        {
            if (stateButtons.ContainsKey(key))
            {
                stateButtons[key](false);
            }
        }
    }
}
