using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using ICanAnimate2.ReactiveModelView;
using Xunit;

namespace ICanAnimate2.Tests.Ui
{
    public class ViewModelTests
    {
        [Fact]
        public void DisposingTheViewModelEndsItsCommandsCanExecuteSubscription()
        {
            var vm = new FRPViewModel();
            var canSave = new Subject<bool>();
            vm.RegisterCommand("Save", canSave);
            ICommand save = ((dynamic)vm).Save;
            int changes = 0;
            save.CanExecuteChanged += (s, e) => changes++;

            canSave.OnNext(true);
            vm.Dispose();
            canSave.OnNext(false);

            Assert.Equal(1, changes);
        }

        [Fact]
        public void RemovingAnItemNotInTheListLeavesTheListAsItIs()
        {
            // The owner feeds the UI's requests back as changes, as a view model does.
            var changes = new Subject<NotifyCollectionChangedEventArgs>();
            var collection = new FRPReadWriteCollection(changes);
            collection.ExternalChanges.Subscribe(changes);

            collection.Add("a");
            collection.Remove("b");

            Assert.Equal(new object[] { "a" }, collection.ToArray());
        }
    }
}
