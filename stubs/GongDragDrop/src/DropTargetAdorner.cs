/*
 * Stand-in for gong-wpf-dragdrop: adorners drawn over a drop target while a drag is over it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Made with (UIElement adornedElement); redrawn with the latest DropInfo on every drag move.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public DropInfo DropInfo { get; internal set; }
    }

    public static class DropTargetAdorners
    {
        /// <summary>
        /// A line at the gap where the dragged item would go in.
        /// </summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var itemsControl = DropInfo.VisualTarget as ItemsControl;
            if (itemsControl == null || itemsControl.Items.Count == 0)
            {
                return;
            }
            int index = Math.Min(DropInfo.InsertIndex, itemsControl.Items.Count - 1);
            var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            if (container == null)
            {
                return;
            }
            var bounds = container.TransformToAncestor(itemsControl).TransformBounds(new Rect(container.RenderSize));
            bool after = DropInfo.InsertIndex > index;
            var pen = new Pen(SystemColors.HighlightBrush, 3);
            if (DragDrop.IsHorizontal(itemsControl))
            {
                double x = after ? bounds.Right : bounds.Left;
                drawingContext.DrawLine(pen, new Point(x, bounds.Top), new Point(x, bounds.Bottom));
            }
            else
            {
                double y = after ? bounds.Bottom : bounds.Top;
                drawingContext.DrawLine(pen, new Point(bounds.Left, y), new Point(bounds.Right, y));
            }
        }
    }
}
