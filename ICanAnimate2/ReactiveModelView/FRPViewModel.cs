/*
 * Exposes a dynamic object whose named members WPF bindings can read and write, with each name
 * wired to an observable by a registration call. Outputs and constants keep their latest value and
 * raise PropertyChanged. Inputs push bound writes into subjects handed back to the caller, and
 * commands turn Execute calls into an observable. TryGetMember and TrySetMember resolve binding
 * requests against these registrations by name. The object also acts as a drag source whose data
 * comes from StartDragHandler, and Dispose ends subscriptions and releases held values, views and
 * collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Dynamic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using GongSolutions.Wpf.DragDrop;

namespace ICanAnimate2.ReactiveModelView
{
    /// <summary>
    /// Holds the view built for the most recent view model from a stream, disposing each view model
    /// it replaces.
    /// </summary>
    internal class ViewItem : IDisposable, INotifyPropertyChanged
    {
        public object Value
        {
            get
            {
                return currentView;
            }
        }

        public ViewItem(IObservable<FRPViewModel> values, Action valueChangedCallback)
        {
            // For each new view model, the previous one is disposed first and the view is rebuilt.
            // Value listeners are then told, and finally the callback lets the owning view model
            // raise its own property.
            subscription = values.Subscribe(x =>
                {
                    if (currentVM != null)
                    {
                        currentVM.Dispose();
                    }
                    currentVM = x;
                    currentView = ViewMapping.ToView(x);
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                    }

                    valueChangedCallback();
                });
        }

        public void Dispose()
        {
            // Unsubscribing first stops new view models arriving during teardown. The fields are
            // nulled, so a second Dispose does nothing.
            if (subscription != null)
            {
                subscription.Dispose();
                subscription = null;
            }
            if (currentVM != null)
            {
                currentVM.Dispose();
                currentVM = null;
            }
            currentView = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private FRPViewModel currentVM;
        private object currentView;
        private IDisposable subscription;
    }

    public class FRPViewModel : DynamicObject, INotifyPropertyChanged, IDisposable, IDragSource
    {
        public string ViewName { get; set; }

        public int DragType
        {
            get;
            private set;
        }

        public object DragId
        {
            get;
            private set;
        }

        public StartDragHandler StartDragHandler { get; set; }

        /// <summary>
        /// Without drag settings, DragType is -1 and DragId is null.
        /// </summary>
        public FRPViewModel()
            : this(-1, null)
        {
        }

        public FRPViewModel(int dragType, object dragId)
        {
            this.DragType = dragType;
            this.DragId = dragId;
        }
        
        public void StartDrag(DragInfo dragInfo)
        {
            // The handler decides the drag from the source item. With no handler or a null result,
            // Effects is set to None, so no data is offered.
            if (this.StartDragHandler != null)
            {
                var dragData = this.StartDragHandler(dragInfo.SourceItem);
                if (dragData != null)
                {
                    dragInfo.Effects = dragData.Effect;
                    dragInfo.Data = dragData.DragData;
                }
                else
                {
                    dragInfo.Effects = DragDropEffects.None;
                }
            }
            else
            {
                dragInfo.Effects = DragDropEffects.None;
            }
        }

        public void AddToDisposeList(IDisposable item)
        {
            disposables.Add(item);
        }

        public void Dispose()
        {
            // Subscriptions end first so that no output arrives during teardown; then child views
            // go, then held values, then collections.
            disposables.Dispose();
            foreach (var view in views.Values)
            {
                view.Dispose();
            }
            views.Clear();
            // A snapshot is enumerated because assigning into currentValues inside the loop would
            // invalidate a live enumerator.
            foreach (var kvp in currentValues.ToList())
            {
                if (kvp.Value != null)
                {
                    // The default comes from the runtime type, so a boxed 5 becomes 0 and a string
                    // becomes null. PropertyChanged lets bindings drop the old object before any
                    // disposal below.
                    currentValues[kvp.Key] = GetDefault(kvp.Value.GetType());
                    OnPropertyChanged(kvp.Key);
                }
                if (disposableValues.Contains(kvp.Key) && kvp.Value is IDisposable)
                {
                    ((IDisposable)kvp.Value).Dispose();
                }
            }
            disposableValues.Clear();
            currentValues.Clear();
            foreach (var kvp in collections)
            {
                if (kvp.Value is IDisposable)
                {
                    ((IDisposable)kvp.Value).Dispose();
                }
            }
            collections.Clear();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IObservable<ICanAnimate2.ReactiveModel.SetDelta> RegisterSet(string propertyName, IObservable<ICanAnimate2.ReactiveModel.SetDelta> toUI)
        {
            var pipe = new FRPCollectionPipe();
            disposables.Add(toUI.Subscribe(pipe.toUI));
            // Add throws on a name already registered as a collection, whereas the read-only and
            // read-write registrations replace it.
            collections.Add(propertyName, pipe);
            return pipe.fromUI;
        }

        public void RegisterConstant(string propertyName, object value)
        {
            // A later constant or output with the same name overwrites this value.
            currentValues[propertyName] = value;
            OnPropertyChanged(propertyName);
        }

        public void RegisterOutputView(string propertyName, IObservable<FRPViewModel> values)
        {
            var item = new ViewItem(values, () =>
                {
                    OnPropertyChanged(propertyName);
                });
            // The view item is disposed through the views dictionary rather than the dispose list.
            // A duplicate name throws.
            views.Add(propertyName, item);
        }

        public void RegisterOutput<T>(string propertyName, IObservable<T> values)
        {
            RegisterOutput<T>(propertyName, values, false);
        }

        public void RegisterOutput<T>(string propertyName, IObservable<T> values, bool disposeOldItems)
        {
            // Seeding with default(T) lets a read before the first emission return 0, false or
            // null instead of missing the member.
            currentValues[propertyName] = GetDefault(typeof(T));
            disposables.Add(values.Subscribe(x =>
                {
                    // The old value is disposed only after PropertyChanged, so bindings have moved
                    // to the new value first.
                    var currentValue = currentValues[propertyName];
                    currentValues[propertyName] = x;
                    OnPropertyChanged(propertyName);
                    if (disposeOldItems && currentValue is IDisposable)
                    {
                        ((IDisposable)currentValue).Dispose();
                    }
                }));
            if (disposeOldItems)
            {
                // Marking the name makes Dispose also dispose the value held at teardown.
                disposableValues.Add(propertyName);
            }
        }

        public IObservable<T> RegisterInput<T>(string propertyName)
        {
            var stream = new Subject<T>();
            // A second input under the same name replaces this one, and the earlier subject stops
            // receiving. The cast throws when the written type does not match; unboxing a boxed
            // int as long fails, for example.
            userInputStreams[propertyName] = (arg) =>
                {
                    var cast = (T)arg;
                    stream.OnNext(cast);
                };
            return stream;
        }

        public IObservable<object> RegisterCommand(string propertyName)
        {
            var command = new FRPCommand();
            // Without a canExecute stream the command holds no subscription, so it is not added to
            // the dispose list. A duplicate name throws.
            commands.Add(propertyName, command);
            return command.OnExecute;
        }

        public IObservable<object> RegisterCommand(string propertyName, IObservable<bool> canExecute)
        {
            var command = new FRPCommand(canExecute);
            commands.Add(propertyName, command);
            // Disposing the view model ends the command's canExecute subscription.
            disposables.Add(command);
            return command.OnExecute;
        }

        public void RegisterReadOnlyCollection<T>(string propertyName, IObservable<ICanAnimate2.ReactiveModel.CollectionChange<T>> changes)
        {
            collections[propertyName] = new FRPReadOnlyCollection<T>(changes);
        }

        public void RegisterReadOnlyCollection<T>(string propertyName, FRPReadOnlyCollection<T> collection)
        {
            collections[propertyName] = collection;
        }

        public IObservable<NotifyCollectionChangedEventArgs> RegisterReadWriteCollection(string propertyName, IObservable<NotifyCollectionChangedEventArgs> changes)
        {
            var collection = new FRPReadWriteCollection(changes);
            collections[propertyName] = collection;
            return collection.ExternalChanges;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Names are tried in a fixed order: values, commands, collections, then views. The
            // first match wins, so a name registered both as a constant and as a command reads as
            // the constant.
            if (currentValues.ContainsKey(binder.Name))
            {
                result = currentValues[binder.Name];
                return true;
            }
            else if (commands.ContainsKey(binder.Name))
            {
                result = commands[binder.Name];
                return true;
            }
            else if (collections.ContainsKey(binder.Name))
            {
                result = collections[binder.Name];
                return true;
            }
            else if (views.ContainsKey(binder.Name))
            {
                // For views, the current view object is returned, not the holder.
                result = views[binder.Name].Value;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        static object GetDefault(Type type)
        {
            // Value types get a fresh zeroed instance, such as 0 for int; reference types get
            // null.
            return (type.IsValueType) ? Activator.CreateInstance(type) : null;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Writes go only to registered inputs and are not stored, so reading the same name
            // back returns an output's value if one shares the name. For other names the set
            // fails.
            if (userInputStreams.ContainsKey(binder.Name))
            {
                userInputStreams[binder.Name](value);
                return true;
            }
            else
            {
                return false;
            }
        }

        private Dictionary<string, object> currentValues = new Dictionary<string, object>();
        private Dictionary<string, Action<object>> userInputStreams = new Dictionary<string, Action<object>>();

        private Dictionary<string, object> collections = new Dictionary<string, object>();
        private Dictionary<string, ICommand> commands = new Dictionary<string, ICommand>();
        private Dictionary<string, ViewItem> views = new Dictionary<string, ViewItem>();

        private HashSet<string> disposableValues = new HashSet<string>();

        /// <summary>
        /// Subscriptions and commands owned by this view model, all ended first in Dispose.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Turns Execute calls into an observable and answers CanExecute from the latest value of an
    /// optional boolean stream.
    /// </summary>
    public class FRPCommand : ICommand, IDisposable
    {
        public IObservable<object> OnExecute
        {
            get
            {
                return onExecute;
            }
        }
        private readonly Subject<object> onExecute = new Subject<object>();

        public event EventHandler CanExecuteChanged;
        public FRPCommand()
        {
        }

        public FRPCommand(IObservable<bool> canExecute)
        {
            canExecuteSubscription = canExecute.Subscribe(x =>
            {
                latestCanExecute = x;
                if (CanExecuteChanged != null)
                {
                    // Raised on every value, even one equal to the last, with null event args.
                    CanExecuteChanged(this, null);
                }
            });
        }

        private IDisposable canExecuteSubscription;

        public void Dispose()
        {
            if (canExecuteSubscription != null)
            {
                canExecuteSubscription.Dispose();
                canExecuteSubscription = null;
            }
        }

        /// <summary>
        /// Starts true, so a command without a stream, or one whose stream has not yet emitted, can
        /// execute.
        /// </summary>
        private bool latestCanExecute = true;
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return latestCanExecute;
        }

        public void Execute(object parameter)
        {
            // Execute does not consult CanExecute; the parameter is forwarded unchanged to
            // subscribers.
            onExecute.OnNext(parameter);
        }
    }
}
