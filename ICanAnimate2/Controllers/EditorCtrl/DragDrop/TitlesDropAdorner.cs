/*
 * Draws the drop preview for a dragged titles clip as a green rectangle at the item's pixel
 * position and width, spanning the target's full height. Nothing is drawn unless the target is a
 * FrameworkElement and the data is a DraggedTitlesItem.
 */
using System.Windows;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;

namespace ICanAnimate2.Controllers.EditorCtrl.DragDrop
{
    public class TitlesDropAdorner : DropTargetAdorner
    {
        public TitlesDropAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var target = DropInfo.VisualTarget as FrameworkElement;

            var item = DropInfo.Data as DraggedTitlesItem;

            if (target != null && item != null)
            {
                // The x values are used directly as offsets from the adorned element's origin.
                drawingContext.DrawRectangle(
                    new SolidColorBrush(Colors.Green),
                    null,
                    new Rect(item.DisplayPosition, 0, item.DisplayWidth, target.ActualHeight));
            }
        }
    }
}
