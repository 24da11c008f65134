/*
 * The first click creates a path that starts at the click point and adds it to the track. Each
 * later click appends a segment to that point. A click within 5 screen units of the start point
 * closes the path instead and returns to the idle polygon state.
 */
using Point = System.Windows.Point;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class PolygonStateHandler : StateHandler<DrawingStatePolygon>
    {
        public PolygonStateHandler(DrawingStatePolygon currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var poly = new ICanAnimate2.Model.PathObject();
            context.commands.SetTemplateValues(context.project, poly);
            poly.StartPoint = point * context.screenToDrawing();
            context.commands.AddDrawingObject(context.project, poly, context.track, context.frame);
            return new DrawingStatePolygonDrawing(poly);
        }
    }

    public class PolygonDrawingStateHandler : StateHandler<DrawingStatePolygonDrawing>
    {
        public PolygonDrawingStateHandler(DrawingStatePolygonDrawing currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            // Matrix is a struct and Invert changes it in place, so this local copy becomes
            // drawing-to-screen. The stored start point is mapped back to screen space, which
            // makes the 5-unit close distance independent of zoom.
            var drawingToScreen = context.screenToDrawing();
            
            drawingToScreen.Invert();
            // For example, start at screen (100,100) and click at (103,104): the length is 5,
            // which is not below 5, so a segment is added and the path stays open.
            if ((CurrentState.Shape.StartPoint * drawingToScreen - point).Length < 5)
            {
                context.commands.DrawingClosePath(CurrentState.Shape, context.track);
                return new DrawingStatePolygon();
            }
            else
            {
                // screenToDrawing() is called again because the earlier copy was inverted.
                var drawingSpacePoint = point * context.screenToDrawing();
                context.commands.AddPathSegment(CurrentState.Shape, drawingSpacePoint, context.track, context.project, true);
                return new DrawingStatePolygonDrawing(CurrentState.Shape);
            }
        }
    }
}
