/*
 * Paints a filled rectangle over an adorned element; setting AreaToFill or Fill repaints it, and
 * nothing is drawn while Fill is null.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ICanAnimate2.View2
{
    public class SolidRectAdorner : Adorner
    {
        private Rect areaToFill;
        public Rect AreaToFill
        {
            get { return areaToFill; }
            set { areaToFill = value; InvalidateVisual(); }
        }

        private Brush fill;
        public Brush Fill
        {
            get { return fill; }
            set { fill = value; InvalidateVisual(); }
        }

        public SolidRectAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Lets mouse input pass through the overlay to the element beneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Fill != null)
            {
                // No outline pen is used, and the rectangle is given in the adorned element's
                // coordinates.
                drawingContext.DrawRectangle(Fill,
                                null, AreaToFill);
            }
        }
    }
}
