/*
 * Defines the modes of a drawing editor overlay as small immutable objects, each deriving from
 * DrawingEditorState and carrying only the data its mode needs: pointer positions, the current
 * selection, a shape being built, or a text caret. Every property has a private setter assigned
 * only in a constructor, so moving between modes or updating a position means building a new state
 * object rather than mutating the current one. Shape tools come in families, such as an idle
 * state, a prepare state holding the press point, and a draw state holding the press point plus
 * the shape. SwitchType lets callers branch on which concrete state they hold through chained Case
 * calls.
 */
using ICanAnimate2.Model;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    /// <summary>
    /// Dispatches on the exact runtime type of a wrapped object; each Case call returns the same
    /// instance so calls can be chained.
    /// </summary>
    public class SwitchType
    {
        private object o;
        private Type type;

        /// <summary>
        /// The type is read once here via GetType, so passing null throws NullReferenceException at
        /// construction rather than in Case.
        /// </summary>
        public SwitchType(object o)
        {
            this.o = o;
            this.type = o.GetType();
        }

        /// <summary>
        /// The match is exact type equality, not assignability. For example, wrapping a
        /// DrawingStateSelect and calling Case&lt;DrawingEditorState&gt; does not run the action,
        /// because the base type is not equal to the runtime type. If no Case matches, nothing
        /// runs, and two Case calls with the same T both run.
        /// </summary>
        public SwitchType Case<T>(Action<T> action)
        {
            if (this.type.Equals(typeof(T)))
                action.Invoke((T)this.o);
            return this;
        }
    }

    /// <summary>
    /// The protected constructor means only subclasses can be created; the base adds no data and
    /// serves as the common type for all modes.
    /// </summary>
    public abstract class DrawingEditorState
    {
        protected DrawingEditorState()
        {
        }
    }

    public class DrawingStateSelect : DrawingEditorState
    {
        public DrawingStateSelect()
        {
        }
    }


    /// <summary>
    /// Holds both the point where the drag began and the latest pointer point, alongside the items
    /// selected so far.
    /// </summary>
    public class DrawingStateDragSelect : DrawingEditorState
    {
        public Point StartPoint
        {
            get; private set;
        }

        public Point CurrentPoint
        {
            get; private set;
        }

        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        /// <summary>
        /// SelectedItems keeps the reference passed in without copying it; if a lazily evaluated
        /// sequence is passed, it is re-evaluated each time it is enumerated.
        /// </summary>
        public DrawingStateDragSelect(Point StartPoint, Point CurrentPoint, IEnumerable<DrawingObject> SelectedItems)
        {
            this.StartPoint = StartPoint;
            this.CurrentPoint = CurrentPoint;
            this.SelectedItems = SelectedItems;
        }
    }


    public class DrawingStateItemsSelected : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        public DrawingStateItemsSelected(IEnumerable<DrawingObject> SelectedItems)
        {
            this.SelectedItems = SelectedItems;
        }
    }


    /// <summary>
    /// Keeping both the initial and the last pointer position lets a consumer compute either the
    /// total or the per-step movement. For example, with initial (10,10), last (15,12) and a new
    /// pointer at (20,20), the step since last is (5,8) and the total is (10,10).
    /// </summary>
    public class DrawingStateDraggingItems : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        public Point InitialMousePos
        {
            get; private set;
        }

        public Point LastMousePos
        {
            get; private set;
        }

        public bool SuppressInvert
        {
            get; private set;
        }

        /// <summary>
        /// All four values are fixed here, so each pointer move needs a new instance to record a
        /// new LastMousePos.
        /// </summary>
        public DrawingStateDraggingItems(IEnumerable<DrawingObject> SelectedItems, Point InitialMousePos, Point LastMousePos, bool SuppressInvert)
        {
            this.SelectedItems = SelectedItems;
            this.InitialMousePos = InitialMousePos;
            this.LastMousePos = LastMousePos;
            this.SuppressInvert = SuppressInvert;
        }
    }


    public class DrawingStateItemsSelectedRotate : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        public DrawingStateItemsSelectedRotate(IEnumerable<DrawingObject> SelectedItems)
        {
            this.SelectedItems = SelectedItems;
        }
    }


    /// <summary>
    /// Carries the same data as DrawingStateDraggingItems; the two are told apart only by runtime
    /// type, for example through SwitchType.
    /// </summary>
    public class DrawingStateDraggingItemsRotate : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        public Point InitialMousePos
        {
            get; private set;
        }

        public Point LastMousePos
        {
            get; private set;
        }

        public bool SuppressInvert
        {
            get; private set;
        }

        public DrawingStateDraggingItemsRotate(IEnumerable<DrawingObject> SelectedItems, Point InitialMousePos, Point LastMousePos, bool SuppressInvert)
        {
            this.SelectedItems = SelectedItems;
            this.InitialMousePos = InitialMousePos;
            this.LastMousePos = LastMousePos;
            this.SuppressInvert = SuppressInvert;
        }
    }


    /// <summary>
    /// Stores a fixed Anchor point and the latest pointer position, together with the items being
    /// resized.
    /// </summary>
    public class DrawingStateResizing : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        public Point Anchor
        {
            get; private set;
        }

        public Point LastMousePos
        {
            get; private set;
        }

        public DrawingStateResizing(IEnumerable<DrawingObject> SelectedItems, Point Anchor, Point LastMousePos)
        {
            this.SelectedItems = SelectedItems;
            this.Anchor = Anchor;
            this.LastMousePos = LastMousePos;
        }
    }


    /// <summary>
    /// Has the same shape as DrawingStateResizing and is distinguished only by its type.
    /// </summary>
    public class DrawingStateRotating : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        public Point Anchor
        {
            get; private set;
        }

        public Point LastMousePos
        {
            get; private set;
        }

        public DrawingStateRotating(IEnumerable<DrawingObject> SelectedItems, Point Anchor, Point LastMousePos)
        {
            this.SelectedItems = SelectedItems;
            this.Anchor = Anchor;
            this.LastMousePos = LastMousePos;
        }
    }


    public class DrawingStateVertex : DrawingEditorState
    {
        public DrawingStateVertex()
        {
        }
    }


    public class DrawingStateVertexItemsSelected : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        public DrawingStateVertexItemsSelected(IEnumerable<DrawingObject> SelectedItems)
        {
            this.SelectedItems = SelectedItems;
        }
    }


    public class DrawingStateVertexDraggingHandle : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems
        {
            get; private set;
        }

        /// <summary>
        /// HandleIndex is stored as given, with no range check against the selected items here.
        /// </summary>
        public int HandleIndex
        {
            get; private set;
        }

        public Point LastMousePos
        {
            get; private set;
        }

        public DrawingStateVertexDraggingHandle(IEnumerable<DrawingObject> SelectedItems, int HandleIndex, Point LastMousePos)
        {
            this.SelectedItems = SelectedItems;
            this.HandleIndex = HandleIndex;
            this.LastMousePos = LastMousePos;
        }
    }


    public class DrawingStateRectangle : DrawingEditorState
    {
        public DrawingStateRectangle()
        {
        }
    }


    /// <summary>
    /// Records only the press point; unlike DrawingStateRectangleDraw, it holds no shape yet.
    /// </summary>
    public class DrawingStateRectanglePrepare : DrawingEditorState
    {
        public Point InitialMousePos
        {
            get; private set;
        }

        public DrawingStateRectanglePrepare(Point InitialMousePos)
        {
            this.InitialMousePos = InitialMousePos;
        }
    }


    /// <summary>
    /// Shape is a PathObject rather than a dedicated rectangle type, while the ellipse counterpart
    /// holds an EllipseObject.
    /// </summary>
    public class DrawingStateRectangleDraw : DrawingEditorState
    {
        public Point InitialMousePos
        {
            get; private set;
        }

        public PathObject Shape
        {
            get; private set;
        }

        public DrawingStateRectangleDraw(Point InitialMousePos, PathObject Shape)
        {
            this.InitialMousePos = InitialMousePos;
            this.Shape = Shape;
        }
    }


    public class DrawingStateEllipse : DrawingEditorState
    {
        public DrawingStateEllipse()
        {
        }
    }


    /// <summary>
    /// Mirrors DrawingStateRectanglePrepare for the ellipse tool by holding only the press point.
    /// </summary>
    public class DrawingStateEllipsePrepare : DrawingEditorState
    {
        public Point InitialMousePos
        {
            get; private set;
        }

        public DrawingStateEllipsePrepare(Point InitialMousePos)
        {
            this.InitialMousePos = InitialMousePos;
        }
    }


    public class DrawingStateEllipseDraw : DrawingEditorState
    {
        public Point InitialMousePos
        {
            get; private set;
        }

        public EllipseObject Shape
        {
            get; private set;
        }

        public DrawingStateEllipseDraw(Point InitialMousePos, EllipseObject Shape)
        {
            this.InitialMousePos = InitialMousePos;
            this.Shape = Shape;
        }
    }


    public class DrawingStatePolygon : DrawingEditorState
    {
        public DrawingStatePolygon()
        {
        }
    }


    /// <summary>
    /// Holds only the shape under construction and no pointer position, so any position data must
    /// be read from Shape.
    /// </summary>
    public class DrawingStatePolygonDrawing : DrawingEditorState
    {
        public PathObject Shape
        {
            get; private set;
        }

        public DrawingStatePolygonDrawing(PathObject Shape)
        {
            this.Shape = Shape;
        }
    }

    public class DrawingStateFreehand : DrawingEditorState
    {
        public DrawingStateFreehand()
        {
        }
    }


    /// <summary>
    /// Like DrawingStatePolygonDrawing, it carries just the PathObject being built.
    /// </summary>
    public class DrawingStateFreehandDrawing : DrawingEditorState
    {
        public PathObject Shape
        {
            get; private set;
        }

        public DrawingStateFreehandDrawing(PathObject Shape)
        {
            this.Shape = Shape;
        }
    }


    public class DrawingStateText : DrawingEditorState
    {
        public DrawingStateText()
        {
        }
    }


    public class DrawingStateTextEditing : DrawingEditorState
    {
        public TextObject Shape
        {
            get; private set;
        }

        public int CaretPosition
        {
            get; private set;
        }

        /// <summary>
        /// CaretPosition is stored without being checked against the text held by Shape.
        /// </summary>
        public DrawingStateTextEditing(TextObject Shape, int CaretPosition)
        {
            this.Shape = Shape;
            this.CaretPosition = CaretPosition;
        }
    }

}
