/*
 * Handles dragging one vertex handle. Each mouse move converts the screen movement since the last
 * position into drawing space, issues a move command and returns a fresh dragging state holding
 * the new point. Mouse up returns to the selection state with the same items.
 */
using ICanAnimate2.Model;
using System.Windows;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class VertexDraggingHandleStateHandler : StateHandler<DrawingStateVertexDraggingHandle>
    {
        public VertexDraggingHandleStateHandler(DrawingStateVertexDraggingHandle currentState, StateContext context)
            : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The delta is measured from the previous move, not from where the drag started, so
            // each command applies only the increment; moving from (10,10) to (13,10) sends (3,0)
            // times the screen-to-drawing transform.
            var drawingVector = (point - CurrentState.LastMousePos) * context.screenToDrawing();
            context.commands.MoveDrawingVertexHandle(
                context.project,
                CurrentState.SelectedItems,
                context.frame,
                CurrentState.HandleIndex,
                drawingVector,
                context.track);
            return new DrawingStateVertexDraggingHandle(
                CurrentState.SelectedItems,
                CurrentState.HandleIndex,
                point);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateVertexItemsSelected(CurrentState.SelectedItems);
        }
    }
}
