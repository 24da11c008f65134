/*
 * The ellipse tool runs through three states: idle, a prepare state that only remembers where the
 * button went down, and a draw state that owns the new ellipse. The ellipse is created on the
 * first mouse move after the press, so a click without movement adds nothing. While drawing, each
 * move sets the ellipse's transform again from the press point to the pointer. Releasing the
 * button goes back to idle.
 */
using System.Windows;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class EllipseStateHandler : StateHandler<DrawingStateEllipse>
    {
        public EllipseStateHandler(DrawingStateEllipse currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            // Only the press point is recorded here; no object exists until the mouse moves.
            return new DrawingStateEllipsePrepare(point);
        }
    }
    
    public class EllipsePrepareStateHandler : StateHandler<DrawingStateEllipsePrepare>
    {
        public EllipsePrepareStateHandler(DrawingStateEllipsePrepare currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateEllipse();
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The object is created, given the template values and added to the track on the first
            // move. The true argument on this first transform differs from the false used on later
            // moves.
            var ellipse = new ICanAnimate2.Model.EllipseObject();
            context.commands.SetTemplateValues(context.project, ellipse);
            context.commands.AddDrawingObject(context.project, ellipse, context.track, context.frame);
            context.commands.DrawingSetTransform(context.project, ellipse, context.frame, DrawingHelpers.TransformForPoints(CurrentState.InitialMousePos, point, context.screenToDrawing()), context.track, true);
            return new DrawingStateEllipseDraw(CurrentState.InitialMousePos, ellipse);
        }
    }
    
    public class EllipseDrawStateHandler : StateHandler<DrawingStateEllipseDraw>
    {
        public EllipseDrawStateHandler(DrawingStateEllipseDraw currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateEllipse();
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The transform is rebuilt from the original press point on every move, so it replaces
            // the previous one rather than adding to it.
            context.commands.DrawingSetTransform(context.project, CurrentState.Shape, context.frame, DrawingHelpers.TransformForPoints(CurrentState.InitialMousePos, point, context.screenToDrawing()), context.track, false);
            return new DrawingStateEllipseDraw(CurrentState.InitialMousePos, CurrentState.Shape);
        }
    }
}
