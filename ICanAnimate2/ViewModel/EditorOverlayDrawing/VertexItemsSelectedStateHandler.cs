/*
 * Handles mouse down while vertex items are selected. A hit on one of the selected items' handles
 * starts dragging that handle. Otherwise the first object in the current frame hit at the point
 * becomes the only selection. A miss on both falls back to the plain vertex state.
 */
using System;
using System.Linq;
using ICanAnimate2.Model;
using System.Windows;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class VertexItemsSelectedStateHandler : StateHandler<DrawingStateVertexItemsSelected>
    {
        public VertexItemsSelectedStateHandler(DrawingStateVertexItemsSelected currentState, StateContext context)
            : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var handles = context.vertexHandles(CurrentState.SelectedItems);
            // Handles are tested in screen coordinates, while objects below are tested after
            // converting to drawing coordinates.
            int index = handles.IndexOf(x => x.Contains(point));
            // A negative index means no handle contains the point.
            if (index >= 0)
            {
                return new DrawingStateVertexDraggingHandle(CurrentState.SelectedItems, index, point);
            }
            else
            {
                var drawingPoint = point * context.screenToDrawing();
                var newItem = context.objectsForFrame()
                    .FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));
                if (newItem != null)
                {
                    return new DrawingStateVertexItemsSelected(Enumerable.Repeat(newItem, 1));
                }
            }
            return new DrawingStateVertex();
        }
    }
}
