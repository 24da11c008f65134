/*
 * A press on an object selects just that object for vertex editing. A press on empty space returns
 * the current state unchanged.
 */
using System.Linq;
using System.Windows;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class VertexStateHandler : StateHandler<DrawingStateVertex>
    {
        public VertexStateHandler(DrawingStateVertex currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var drawingPoint = point * context.screenToDrawing();
            var hit = context.objectsForFrame().FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));

            if (hit != null)
            {
                // Only the hit object is selected, without ObjectsGroupedWith, unlike the select
                // tool, which takes the whole group.
                return new DrawingStateVertexItemsSelected(Enumerable.Repeat(hit, 1));
            }
            else
            {
                return CurrentState;
            }
        }
    }
}
