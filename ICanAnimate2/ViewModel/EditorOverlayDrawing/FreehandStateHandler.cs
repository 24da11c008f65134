/*
 * Pressing the button creates a path with its stroke on and fill set to none, starts it at the
 * press point in drawing space, and adds it to the track. Each move while the button is held
 * appends one segment at the pointer. Releasing goes back to the idle freehand state.
 */
using System.Windows;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class FreehandStateHandler : StateHandler<DrawingStateFreehand>
    {
        public FreehandStateHandler(DrawingStateFreehand currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var path = new ICanAnimate2.Model.PathObject();
            context.commands.SetTemplateValues(context.project, path);
            // These two values are set after SetTemplateValues, so they override whatever the
            // template supplies.
            path.HasLine.Current = true;
            path.FillType.Current = ICanAnimate2.Model.FillType.None;
            path.StartPoint = point * context.screenToDrawing();
            context.commands.AddDrawingObject(context.project, path, context.track, context.frame);
            
            return new DrawingStateFreehandDrawing(path);
        }
    }
    
    public class FreehandDrawingStateHandler : StateHandler<DrawingStateFreehandDrawing>
    {
        public FreehandDrawingStateHandler(DrawingStateFreehandDrawing currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            var drawingSpacePoint = point * context.screenToDrawing();
            // One segment is added per move event, so how dense the points are follows the rate of
            // mouse events.
            context.commands.AddPathSegment(CurrentState.Shape, drawingSpacePoint, context.track, context.project, true);
            return new DrawingStateFreehandDrawing(CurrentState.Shape);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateFreehand();
        }
    }
}
