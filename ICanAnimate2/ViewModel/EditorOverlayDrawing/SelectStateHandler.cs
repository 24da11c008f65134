/*
 * Selection runs as a state machine. From idle, a click on an object drags its group, and a click
 * on empty space starts a selection box. On release, the box selects the objects whose bounds lie
 * fully inside it. With items selected, a press on a handle resizes them, or rotates them in
 * rotate mode. A press on an object drags, and a press elsewhere starts a new box. Drags, resizes
 * and rotations apply an incremental transform on each move, measured from the last pointer
 * position. A short click on an already-selected item switches between the scale and rotate modes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public class SelectStateHandler : StateHandler<DrawingStateSelect>
    {
        public SelectStateHandler(DrawingStateSelect currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var drawingPoint = point * context.screenToDrawing();
            // Hit testing is done in drawing space, and FirstOrDefault takes the first hit in
            // objectsForFrame order.
            var hit = context.objectsForFrame().FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));

            if (hit != null)
            {
                // The press point is passed as both the initial and the last position. Passing
                // true stops a click on a newly grabbed object from switching it into rotate mode.
                return new DrawingStateDraggingItems(context.track.ObjectsGroupedWith(hit), point, point, true);
            }
            else
            {
                return new DrawingStateDragSelect(point, point, Enumerable.Empty<ICanAnimate2.Model.DrawingObject>());
            }
        }
    }
    
    public class DragSelectStateHandler : StateHandler<DrawingStateDragSelect>
    {
        public DragSelectStateHandler(DrawingStateDragSelect currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // Only the moving corner is updated; which objects fall in the box is worked out on
            // release.
            return new DrawingStateDragSelect(CurrentState.StartPoint, point, CurrentState.SelectedItems);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            // Both corners are converted to drawing space, and Rect orders them, so the box can be
            // dragged in any direction.
            var selectBox = new Rect(point * context.screenToDrawing(), CurrentState.StartPoint * context.screenToDrawing());
            // Rect.Contains(Rect) needs the whole object bounds inside the box, so partly covered
            // objects are left out. Union merges in items kept from an earlier selection without
            // adding duplicates.
            var hits = context.objectsForFrame().Where(x => selectBox.Contains(x.DrawingSpaceBounds(context.frame))).Union(CurrentState.SelectedItems).ToList();

            // An empty result, such as a box over empty space with nothing kept, goes back to
            // idle.
            if (hits.Any())
            {
                return new DrawingStateItemsSelected(hits);
            }
            else
            {
                return new DrawingStateSelect();
            }
        }
    }
    
    public class DraggingItemsStateHandler : StateHandler<DrawingStateDraggingItems>
    {
        public DraggingItemsStateHandler(DrawingStateDraggingItems currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The delta is taken from the last pointer position, so each move applies only its own
            // increment. Multiplying a Vector by a Matrix ignores the matrix offset, so only scale
            // and rotation affect it. For example, a 10-unit screen move under a 0.5 scale moves
            // the items 5 drawing units.
            var delta = (point - CurrentState.LastMousePos) * context.screenToDrawing();
            var matrix = new Matrix();
            matrix.Translate(delta.X, delta.Y);
            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, matrix, context.track);

            // The initial press position is kept for the click test on release, and the current
            // point becomes the new last position.
            return new DrawingStateDraggingItems(CurrentState.SelectedItems, CurrentState.InitialMousePos, point, CurrentState.SuppressInvert);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            context.project.CommandBuffer.ForceBlockBreak();
            
            // Movement of at most 5 screen units counts as a click. A click on an already-selected
            // item switches it into rotate mode. For example, (100,100) to (103,104) has length 5
            // and switches.
            if ((point - CurrentState.InitialMousePos).Length <= 5 && ! CurrentState.SuppressInvert)
            {
                return new DrawingStateItemsSelectedRotate(CurrentState.SelectedItems);
            }
            else
            {
                return new DrawingStateItemsSelected(CurrentState.SelectedItems);
            }
        }
    }
    
    public class DraggingItemsRotateStateHandler : StateHandler<DrawingStateDraggingItemsRotate>
    {
        public DraggingItemsRotateStateHandler(DrawingStateDraggingItemsRotate currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // This is the same incremental move as in DraggingItemsStateHandler. This variant
            // remembers that the selection was in rotate mode.
            var delta = (point - CurrentState.LastMousePos) * context.screenToDrawing();
            var matrix = new Matrix();
            matrix.Translate(delta.X, delta.Y);
            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, matrix, context.track);

            return new DrawingStateDraggingItemsRotate(CurrentState.SelectedItems, CurrentState.InitialMousePos, point, CurrentState.SuppressInvert);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            context.project.CommandBuffer.ForceBlockBreak();

            // Here a short click goes the other way, from rotate mode back to scale mode. A real
            // drag keeps rotate mode.
            if ((point - CurrentState.InitialMousePos).Length <= 5 && ! CurrentState.SuppressInvert)
            {
                return new DrawingStateItemsSelected(CurrentState.SelectedItems);
            }
            else
            {
                return new DrawingStateItemsSelectedRotate(CurrentState.SelectedItems);
            }
        }
    }
    
    public class ItemsSelectedStateHandler : StateHandler<DrawingStateItemsSelected>
    {
        public ItemsSelectedStateHandler(DrawingStateItemsSelected currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var bounds = context.bounds(CurrentState.SelectedItems);
            var handles = context.handlesForBounds(bounds);
            
            // Handles are tested against the screen point in array order, and the first one
            // containing it wins. Its index chooses the anchor.
            for (var i = 0; i < handles.Length; i++)
            {
                if (handles[i].Contains(point))
                {
                    var anchor = context.anchorForHandle(bounds, i);
                    // The anchor is kept as a screen point; ResizingStateHandler converts it with
                    // screenToDrawing on each move.
                    return new DrawingStateResizing(CurrentState.SelectedItems, anchor, point);
                }
            }
            
            var drawingPoint = point * context.screenToDrawing();
            var hit = context.objectsForFrame().FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));

            if (hit != null)
            {
                if (CurrentState.SelectedItems.Contains(hit))
                {
                    // Passing false lets a click on an already-selected item switch into rotate
                    // mode on release.
                    return new DrawingStateDraggingItems(CurrentState.SelectedItems, point, point, false);
                }
                else
                {
                    var heldGroup = context.track.ObjectsGroupedWith(hit);
                    // With Shift held, the clicked object's group is added to the current
                    // selection. Without Shift, the group replaces it.
                    var toDrag = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ? heldGroup.Union(CurrentState.SelectedItems).ToList() : heldGroup;
                    return new DrawingStateDraggingItems(toDrag, point, point, true);
                }
            }
            else
            {
                var keepSelection = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                // With Shift held, the current selection is passed on, and the box result is
                // joined with it on release.
                return new DrawingStateDragSelect(point, point, keepSelection ? CurrentState.SelectedItems : Enumerable.Empty<ICanAnimate2.Model.DrawingObject>());
            }
        }
    }
    
    public class ItemsSelectedRotateStateHandler : StateHandler<DrawingStateItemsSelectedRotate>
    {
        public ItemsSelectedRotateStateHandler(DrawingStateItemsSelectedRotate currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            var bounds = context.bounds(CurrentState.SelectedItems);
            var handles = context.handlesForBounds(bounds);
            
            for (var i = 0; i < handles.Length; i++)
            {
                if (handles[i].Contains(point))
                {
                    // Every handle rotates about the centre of the selection bounds, whatever its
                    // index. The centre is treated as a screen point, because RotatingStateHandler
                    // converts it with screenToDrawing.
                    var anchor = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                    return new DrawingStateRotating(CurrentState.SelectedItems, anchor, point);
                }
            }
            
            var drawingPoint = point * context.screenToDrawing();
            var hit = context.objectsForFrame().FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));

            if (hit != null)
            {
                if (CurrentState.SelectedItems.Contains(hit))
                {
                    // Dragging keeps rotate mode, so a real drag returns here, and a short click
                    // switches back to scale mode.
                    return new DrawingStateDraggingItemsRotate(CurrentState.SelectedItems, point, point, false);
                }
                else
                {
                    // Grabbing an unselected object leaves rotate mode and drags that object's
                    // group in scale mode. Shift has no effect here.
                    return new DrawingStateDraggingItems(context.track.ObjectsGroupedWith(hit), point, point, true);
                }
            }
            else
            {
                var keepSelection = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                return new DrawingStateDragSelect(point, point, keepSelection ? CurrentState.SelectedItems : Enumerable.Empty<ICanAnimate2.Model.DrawingObject>());
            }
        }
    }
    
    public class ResizingStateHandler : StateHandler<DrawingStateResizing>
    {
        public ResizingStateHandler(DrawingStateResizing currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            var lastPointDrawing = CurrentState.LastMousePos * context.screenToDrawing();
            var thisPointDrawing = point * context.screenToDrawing();
            var anchorDrawing = CurrentState.Anchor * context.screenToDrawing();

            var lastDelta = lastPointDrawing - anchorDrawing;
            var thisDelta = thisPointDrawing - anchorDrawing;
            
            // Per-axis scale is the ratio of the current offset from the anchor to the last
            // offset. For example, anchor x 0, last x 50, now x 60 gives 1.2. Crossing the anchor
            // gives a negative ratio and mirrors. A zero last offset leaves that axis as it is, so
            // the division is never by zero and the objects never collapse.
            var scale = new Vector(lastDelta.X == 0 ? 1 : thisDelta.X / lastDelta.X, lastDelta.Y == 0 ? 1 : thisDelta.Y / lastDelta.Y);
            var matrix = new Matrix();
            // ScaleAt scales about the anchor, so the anchor point stays where it is while the
            // other side follows the pointer.
            matrix.ScaleAt(scale.X, scale.Y, anchorDrawing.X, anchorDrawing.Y);
            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, matrix, context.track);

            // The anchor stays fixed and the last position moves on, so the per-move ratios
            // multiply to the total. For example, anchor 0 with x 50, then 55, then 60 gives 1.1 ×
            // 1.0909, which is 1.2.
            return new DrawingStateResizing(CurrentState.SelectedItems, CurrentState.Anchor, point);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            // Releasing a resize always returns to the scale-mode selection.
            context.project.CommandBuffer.ForceBlockBreak();
            return new DrawingStateItemsSelected(CurrentState.SelectedItems);
        }
    }
    
    public class RotatingStateHandler : StateHandler<DrawingStateRotating>
    {
        public RotatingStateHandler(DrawingStateRotating currentState, StateContext context) : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            var lastPointDrawing = CurrentState.LastMousePos * context.screenToDrawing();
            var thisPointDrawing = point * context.screenToDrawing();
            var anchorDrawing = CurrentState.Anchor * context.screenToDrawing();

            // AngleBetween gives the signed angle in degrees from the last offset to the current
            // one, which is the unit RotateAt expects. For example, (10,0) to (0,10) gives 90.
            var angle = Vector.AngleBetween(lastPointDrawing - anchorDrawing, thisPointDrawing - anchorDrawing);
            var matrix = new Matrix();
            matrix.RotateAt(angle, anchorDrawing.X, anchorDrawing.Y);
            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, matrix, context.track);

            return new DrawingStateRotating(CurrentState.SelectedItems, CurrentState.Anchor, point);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            context.project.CommandBuffer.ForceBlockBreak();
            // Releasing a rotation returns to the rotate-mode selection, so the rotate handles
            // stay shown.
            return new DrawingStateItemsSelectedRotate(CurrentState.SelectedItems);
        }
    }
}
