/*
 * Links a WPF ListBox's selection to a pair of SetDelta streams. FRPCollectionPipe holds one
 * subject for deltas going to the UI and one for deltas coming from it. Setting the Selection.Pipe
 * attached property on a ListBox creates a SelectionPropertyInstance. That instance first reports
 * the current selection through FromUI, then forwards every SelectionChanged as a delta and
 * applies each ToUI delta back onto the ListBox. Bindings are kept per ListBox in a static
 * dictionary, so reassigning or clearing the property disposes the earlier binding first.
 */
using ICanAnimate2.ReactiveModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;
using ICanAnimate2.ReactiveModelView;
using System.Windows;
using System.Reactive;
using Relational2;

namespace ICanAnimate2.ReactiveModelView
{
	public class FRPCollectionPipe : ISelectionPipe
	{
		public Subject<SetDelta> toUI = new Subject<SetDelta>();
		public IObservable<SetDelta> ToUI
		{
			get
			{
				return this.toUI;
			}
		}

		public Subject<SetDelta> fromUI = new Subject<SetDelta>();
		public IObserver<SetDelta> FromUI
		{
			get
			{
				return this.fromUI;
			}
		}
	}


	public class DragStartData
	{
		public DragDropEffects Effect { get; private set; }
		public object DragData { get; private set; }
		public DragStartData(DragDropEffects effect, object data)
		{
			// A None effect is replaced with Move, so Effect is never None.
			this.Effect = (effect == DragDropEffects.None) ? DragDropEffects.Move : effect;
			this.DragData = data;
		}
	}
}

namespace ICanAnimate2.ReactiveModelView
{
    public static class Selection
    {
        public static void SetPipe(ListBox obj, ISelectionPipe value)
        {
            obj.SetValue(PipeProperty, value);
        }

        public static ISelectionPipe GetPipe(ListBox obj)
        {
            return (ISelectionPipe)obj.GetValue(PipeProperty);
        }

        /// <summary>
        /// Entries are added and removed only in PipePropertyChanged, keyed by the ListBox that
        /// carries the property.
        /// </summary>
        static Dictionary<Control, IDisposable> instances = new Dictionary<Control,IDisposable>();

        private static void PipePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox listbox = d as ListBox;

            if(listbox == null)
            {
                return;
            }

            // The old binding is disposed before a new one is added, so that two subscriptions
            // never drive the same ListBox and Add does not throw on a duplicate key.
            if(instances.ContainsKey(listbox))
            {
                instances[listbox].Dispose();
                instances.Remove(listbox);
            }

            // A null value, or one that is not an ISelectionPipe, leaves the ListBox with no
            // binding.
            if(e.NewValue != null && e.NewValue is ISelectionPipe)
            {
                ISelectionPipe pipe = (ISelectionPipe)e.NewValue;
                instances.Add(listbox, new SelectionPropertyInstance(listbox, pipe));
            }
        }

        public static readonly DependencyProperty PipeProperty =
            DependencyProperty.RegisterAttached("Pipe", typeof(ISelectionPipe), typeof(Selection), new FrameworkPropertyMetadata(
                new PropertyChangedCallback(PipePropertyChanged)));
    }

    class SelectionPropertyInstance : IDisposable
    {
        ListBox listBox;
        ISelectionPipe pipe;
        IDisposable listener;
        public SelectionPropertyInstance(ListBox listBox, ISelectionPipe pipe)
        {
            this.listBox = listBox;
            this.pipe = pipe;

            // An existing selection is sent as all-added with nothing removed, so whoever listens
            // on FromUI starts with the same selection as the ListBox.
            if (listBox.SelectedItems.Count > 0)
            {
                pipe.FromUI.OnNext(new SetDelta(listBox.SelectedItems, new List<object>()));
            }


            StartListeningToUI();

            listener = pipe.ToUI.Subscribe(x =>
            {
                // The handler is detached while the delta is applied, so selection changes made
                // here are not echoed back into FromUI; it is reattached at the end.
                StopListeningToUI();
                // In single mode the selected item is cleared only if it is among the removed
                // items, and then the first added item is taken only if nothing is selected; e.g.
                // selected A with added B and removed A ends on B, while added B alone keeps A.
                if (listBox.SelectionMode == SelectionMode.Single)
                {
                    if (x.RemovedItems.Contains(listBox.SelectedItem))
                    {
                        listBox.SelectedItem = null;
                    }
                    if (x.AddedItems.Count > 0 && listBox.SelectedItem == null)
                    {
                        listBox.SelectedItem = x.AddedItems.First();
                    }
                }
                else
                {
                    // In multiple mode the Contains checks skip removals of unselected items and
                    // additions of items that are already selected.
                    foreach (object removed in x.RemovedItems)
                    {
                        if (listBox.SelectedItems.Contains(removed))
                        {
                            listBox.SelectedItems.Remove(removed);
                        }
                    }
                    foreach (object added in x.AddedItems)
                    {
                        if (!listBox.SelectedItems.Contains(added))
                        {
                            listBox.SelectedItems.Add(added);
                        }
                    }
                }
                StartListeningToUI();
            });
        }


        void StartListeningToUI()
        {
            listBox.SelectionChanged += listBox_SelectionChanged;
        }

        void StopListeningToUI()
        {
            listBox.SelectionChanged -= listBox_SelectionChanged;
        }

        void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The arguments go in the order added, removed, the same order used for the initial
            // delta.
            SetDelta change = new SetDelta(e.AddedItems, e.RemovedItems);

            pipe.FromUI.OnNext(change);
        }


        public void Dispose()
        {
            StopListeningToUI();
            listener.Dispose();

        }
    }
}
