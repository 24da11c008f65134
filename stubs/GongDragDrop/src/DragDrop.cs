/*
 * Stand-in for gong-wpf-dragdrop: attached properties that make an items control a drag source
 * and/or a drop target, run through handlers, with the drag itself done by WPF's own
 * System.Windows.DragDrop.
 *
 * Source (IsDragSource true or a DragHandler set): pressing an item and moving past the system
 * drag distance calls the handler's StartDrag; with no handler, the item itself is dragged (or,
 * when the item is an IDragSource, it is asked). Target (IsDropTarget true or a DropHandler set):
 * each move over it calls DragOver with the pointer's position and insert index and shows the
 * adorner it names; a drop calls Drop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
            new UIPropertyMetadata(false, (d, e) => HookSource((UIElement)d)));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
            new UIPropertyMetadata(false, (d, e) => HookTarget((UIElement)d)));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop),
            new UIPropertyMetadata(null, (d, e) => HookSource((UIElement)d)));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop),
            new UIPropertyMetadata(null, (d, e) => HookTarget((UIElement)d)));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static IDragSource GetDragHandler(UIElement target) { return (IDragSource)target.GetValue(DragHandlerProperty); }
        public static void SetDragHandler(UIElement target, IDragSource value) { target.SetValue(DragHandlerProperty, value); }
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        /// <summary>
        /// The format the dragged data travels under inside the DataObject.
        /// </summary>
        const string DataFormat = "GongSolutions.Wpf.DragDrop";

        class PendingDrag
        {
            public UIElement Source;
            public object Item;
            public Point Start;
            public Point ItemPosition;
        }

        static PendingDrag pending;
        static DropTargetAdorner adorner;

        static void HookSource(UIElement element)
        {
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            element.PreviewMouseLeftButtonUp -= SourceMouseUp;
            if (GetIsDragSource(element) || GetDragHandler(element) != null)
            {
                element.PreviewMouseLeftButtonDown += SourceMouseDown;
                element.PreviewMouseMove += SourceMouseMove;
                element.PreviewMouseLeftButtonUp += SourceMouseUp;
            }
        }

        static void HookTarget(UIElement element)
        {
            element.DragEnter -= TargetDragOver;
            element.DragOver -= TargetDragOver;
            element.DragLeave -= TargetDragLeave;
            element.Drop -= TargetDrop;
            if (GetIsDropTarget(element) || GetDropHandler(element) != null)
            {
                element.AllowDrop = true;
                element.DragEnter += TargetDragOver;
                element.DragOver += TargetDragOver;
                element.DragLeave += TargetDragLeave;
                element.Drop += TargetDrop;
            }
        }

        static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            pending = null;
            var itemsControl = sender as ItemsControl;
            var origin = e.OriginalSource as DependencyObject;
            if (itemsControl == null || origin == null)
            {
                return;
            }
            var container = ItemsControl.ContainerFromElement(itemsControl, origin) as UIElement;
            if (container == null)
            {
                return;
            }
            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
            {
                item = container;
            }
            pending = new PendingDrag
            {
                Source = itemsControl,
                Item = item,
                Start = e.GetPosition(itemsControl),
                ItemPosition = e.GetPosition((item as UIElement) ?? container),
            };
        }

        static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            if (pending == null || pending.Source != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var moved = e.GetPosition(pending.Source) - pending.Start;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            var drag = pending;
            pending = null;

            var dragInfo = new DragInfo(drag.Item, drag.ItemPosition);
            var handler = GetDragHandler(drag.Source) ?? (drag.Item as IDragSource);
            if (handler != null)
            {
                handler.StartDrag(dragInfo);
            }
            else
            {
                dragInfo.Data = drag.Item;
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
            if (dragInfo.Effects != DragDropEffects.None && dragInfo.Data != null)
            {
                System.Windows.DragDrop.DoDragDrop(drag.Source, new DataObject(DataFormat, dragInfo.Data), dragInfo.Effects);
                RemoveAdorner();
            }
        }

        static void SourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            pending = null;
        }

        static DropInfo MakeDropInfo(UIElement target, DragEventArgs e)
        {
            object data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data;
            return new DropInfo(data, target, e.GetPosition(target), InsertIndex(target as ItemsControl, e));
        }

        /// <summary>
        /// The gap before the item under the pointer, or after it when the pointer is past the
        /// item's middle; after the last item when the pointer is over no item.
        /// </summary>
        static int InsertIndex(ItemsControl itemsControl, DragEventArgs e)
        {
            if (itemsControl == null)
            {
                return 0;
            }
            var origin = e.OriginalSource as DependencyObject;
            var container = origin == null ? null : ItemsControl.ContainerFromElement(itemsControl, origin) as FrameworkElement;
            if (container == null)
            {
                return itemsControl.Items.Count;
            }
            int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
            var position = e.GetPosition(container);
            bool pastMiddle = IsHorizontal(itemsControl)
                ? position.X > container.ActualWidth / 2
                : position.Y > container.ActualHeight / 2;
            return pastMiddle ? index + 1 : index;
        }

        /// <summary>
        /// Whether the items control lays its items out left to right.
        /// </summary>
        internal static bool IsHorizontal(ItemsControl itemsControl)
        {
            var panel = FindItemsHost(itemsControl);
            if (panel is StackPanel)
                return ((StackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is VirtualizingStackPanel)
                return ((VirtualizingStackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is WrapPanel)
                return ((WrapPanel)panel).Orientation == Orientation.Horizontal;
            return false;
        }

        static Panel FindItemsHost(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var panel = child as Panel;
                if (panel != null && panel.IsItemsHost)
                    return panel;
                panel = FindItemsHost(child);
                if (panel != null)
                    return panel;
            }
            return null;
        }

        static void TargetDragOver(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var handler = GetDropHandler(target);
            if (handler == null)
            {
                return;
            }
            var dropInfo = MakeDropInfo(target, e);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
            ShowAdorner(target, dropInfo);
        }

        static void TargetDragLeave(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            // Moving onto a child of the target also raises DragLeave; the adorner stays then.
            if (!new Rect(target.RenderSize).Contains(e.GetPosition(target)))
            {
                RemoveAdorner();
            }
        }

        static void TargetDrop(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var handler = GetDropHandler(target);
            RemoveAdorner();
            if (handler == null)
            {
                return;
            }
            handler.Drop(MakeDropInfo(target, e));
            e.Handled = true;
        }

        static void ShowAdorner(UIElement target, DropInfo dropInfo)
        {
            var type = dropInfo.DropTargetAdorner;
            if (adorner != null && (type == null || adorner.GetType() != type || adorner.AdornedElement != target))
            {
                RemoveAdorner();
            }
            if (type == null)
            {
                return;
            }
            if (adorner == null)
            {
                var layer = AdornerLayer.GetAdornerLayer(target);
                if (layer == null)
                {
                    return;
                }
                adorner = (DropTargetAdorner)Activator.CreateInstance(type, target);
                adorner.DropInfo = dropInfo;
                layer.Add(adorner);
            }
            adorner.DropInfo = dropInfo;
            adorner.InvalidateVisual();
        }

        static void RemoveAdorner()
        {
            if (adorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (layer != null)
                {
                    layer.Remove(adorner);
                }
                adorner = null;
            }
        }
    }
}
