/*
 * Defines the set of modes for the mask editing overlay as small immutable classes that carry no
 * logic. Each subclass of MaskEditorState is one mode; the mode is identified by its runtime type,
 * and the data it needs is fixed in the constructor. Some modes hold the shape being worked on,
 * and the drag, resize and rotate modes also hold mouse positions. Because every setter is
 * private, changing a stored position means building a new state object.
 */
using System.Reactive.Subjects;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.Model;
using WV = ICanAnimate2.View;

namespace ICanAnimate2.ViewModel.EditorOverlays
{
    /// <summary>
    /// The base class holds no data and its constructor is protected, so only the subclasses are
    /// ever created and code tells modes apart by type.
    /// </summary>
    public abstract class MaskEditorState 
    {
        protected MaskEditorState()
        {
        }
    }

    /// <summary>
    /// Mode with nothing selected; it carries no shape.
    /// </summary>
    public class MaskStateSelect : MaskEditorState
    {
        public MaskStateSelect() : base()
        {
        }
    }

    //Select
    public class MaskStateItemSelected :  MaskEditorState
    {
        public MaskShape Shape { get; private set; }
        public MaskStateItemSelected(MaskShape Shape) : base ()
        {
            this.Shape = Shape;
        }
    }
    //Drag new or existing shape
    public class MaskStateDraggingItem : MaskEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// Kept under its own name as given by the caller; nothing in this class reads it.
        /// </summary>
        public bool suppressInvert { get; private set; }
        /// <summary>
        /// Both the drag start and the latest pointer position are kept, so movement can be
        /// measured from either one.
        /// </summary>
        public Point InitialMousePos {get; private set;}
        public Point LastMousePos {get; private set;}

        /// <summary>
        /// All four values are set once here; a new pointer position needs a new instance.
        /// </summary>
        public MaskStateDraggingItem(MaskShape Shape, bool suppressInvert, Point InitialMousePos, Point LastMousePos) : base()
        {
            this.Shape = Shape;
            this.suppressInvert = suppressInvert;
            this.InitialMousePos = InitialMousePos;
            this.LastMousePos = LastMousePos;
        }
    }
    //Rotate
    public class MaskStateItemSelectedRotate : MaskEditorState
    {
        public MaskShape Shape { get; private set; }
        public MaskStateItemSelectedRotate(MaskShape Shape) : base()
        {
            this.Shape = Shape;
        }
    }

    //Drag new or existing shape
    public class MaskStateDraggingItemRotate : MaskEditorState
    {
        public MaskShape Shape { get; private set; }
         public bool suppressInvert { get; private set; }
         public Point InitialMousePos {get; private set;}
        public Point LastMousePos {get; private set;}

        /// <summary>
        /// Holds the same data as MaskStateDraggingItem; only the type separates the two modes.
        /// </summary>
        public MaskStateDraggingItemRotate(MaskShape Shape, bool suppressInvert, Point InitialMousePos, Point LastMousePos) : base()
        {
            this.Shape = Shape;
            this.suppressInvert = suppressInvert;
            this.InitialMousePos = InitialMousePos;
            this.LastMousePos = LastMousePos;
        }
    }

    //Resize
    public class MaskStateResizing : MaskEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// A fixed point stored with the shape; this class does not use it in any calculation.
        /// </summary>
        public Point anchor {get; private set;}
        public Point LastMousePos {get; private set;}

        public MaskStateResizing(MaskShape Shape, Point anchor, Point LastMousePos) : base()
        {
            this.Shape = Shape;
            this.anchor = anchor;
            this.LastMousePos = LastMousePos;
        }
    }

    //Rotate
    public class MaskStateRotating : MaskEditorState
    {
        public MaskShape Shape { get; private set; }
        public Point anchor {get; private set;}
        public Point LastMousePos {get; private set;}

        /// <summary>
        /// Carries the same data as MaskStateResizing; the two differ only in type.
        /// </summary>
        public MaskStateRotating(MaskShape Shape, Point anchor, Point LastMousePos) : base()
        {
            this.Shape = Shape;
            this.anchor = anchor;
            this.LastMousePos = LastMousePos;
        }
    }

    //Vertex Items no handles state
    public class MaskStateVertex : MaskEditorState
    {
        public MaskStateVertex() : base()
        {
        }
    }

    //Vertex item selected
    public class MaskStateVertexItemSelected :  MaskEditorState
    {
        public MaskShape Shape { get; private set; }
        public MaskStateVertexItemSelected(MaskShape Shape) : base ()
        {
            this.Shape = Shape;
        }
    }

    //Drag vertex handle
    public class MaskStateVertexDraggingHandle : MaskEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// Not range-checked here, so whoever creates this state must give an index that is valid
        /// for Shape.
        /// </summary>
        public int HandleIndex { get; private set; }
        public Point LastMousePos { get; private set; }
        public MaskStateVertexDraggingHandle(MaskShape Shape, int HandleIndex, Point LastMousePos) : base()
        {
            this.Shape = Shape;
            this.HandleIndex = HandleIndex;
            this.LastMousePos = LastMousePos;
        }
    }

    //Draw polygon
    //////////////////////////////////////////////
    //Polygon state (commit point/move point/exit)
    public class MaskStatePolygon : MaskEditorState
    {
        /// <summary>
        /// Holds no data; the polygon under construction is carried only by
        /// MaskStateDrawingPolygon.
        /// </summary>
        public MaskStatePolygon() : base()
        {
        }
    }

    //Drag (commit point/move point)
    public class MaskStateDrawingPolygon : MaskEditorState
    {
        /// <summary>
        /// Typed as PolygonMaskShape, not MaskShape, so polygon-specific members can be used
        /// without a cast.
        /// </summary>
        public PolygonMaskShape Shape { get; private set; }
        public MaskStateDrawingPolygon(PolygonMaskShape Shape) : base()
        {
            this.Shape = Shape;
        }
    }

}
