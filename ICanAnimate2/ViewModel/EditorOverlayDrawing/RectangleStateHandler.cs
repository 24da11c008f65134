/*
 * The rectangle tool runs through three states: idle, a prepare state that holds only the press
 * point, and a draw state that owns the new rectangle. The rectangle is built with
 * PathObject.CreateRectangle on the first mouse move after the press, so a click without movement
 * adds nothing. Each later move sets its transform again from the press point to the pointer.
 * Releasing the button returns to idle.
 */
using System.Windows;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class RectangleStateHandler : StateHandler<DrawingStateRectangle>
    {
        public RectangleStateHandler(DrawingStateRectangle currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            // No object is made yet; the press point becomes the fixed corner of the drag.
            return new DrawingStateRectanglePrepare(point);
        }
    }
    
    public class RectanglePrepareStateHandler : StateHandler<DrawingStateRectanglePrepare>
    {
        public RectanglePrepareStateHandler(DrawingStateRectanglePrepare currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateRectangle();
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // Creation, template values, adding to the track and the first transform all happen on
            // the first move. This first transform passes true, while later moves pass false.
            var rectangle = ICanAnimate2.Model.PathObject.CreateRectangle();
            context.commands.SetTemplateValues(context.project, rectangle);
            context.commands.AddDrawingObject(context.project, rectangle, context.track, context.frame);
            context.commands.DrawingSetTransform(context.project, rectangle, context.frame, DrawingHelpers.TransformForPoints(CurrentState.InitialMousePos, point, context.screenToDrawing()), context.track, true);
            return new DrawingStateRectangleDraw(CurrentState.InitialMousePos, rectangle);
        }
    }
    
    public class RectangleDrawStateHandler : StateHandler<DrawingStateRectangleDraw>
    {
        public RectangleDrawStateHandler(DrawingStateRectangleDraw currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateRectangle();
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The transform is computed from the original press point each time, so it replaces
            // the previous one rather than building on it.
            context.commands.DrawingSetTransform(context.project, CurrentState.Shape, context.frame, DrawingHelpers.TransformForPoints(CurrentState.InitialMousePos, point, context.screenToDrawing()), context.track, false);
            // The same start point and shape carry forward into the next draw state.
            return new DrawingStateRectangleDraw(CurrentState.InitialMousePos, CurrentState.Shape);
        }
    }
}
