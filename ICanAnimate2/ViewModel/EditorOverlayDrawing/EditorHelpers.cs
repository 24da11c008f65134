/*
 * Each drawing-editor input event is handled by an object that takes a point, key or text and
 * returns the editor state that should follow. By default every event returns the current state
 * unchanged, so a handler only overrides the events it reacts to. A StateContext carries the
 * project, track and frame being edited, plus callbacks the handlers call for objects, coordinate
 * conversion, bounds and handles. Edits go through its AppCommands.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    /// <summary>
    /// The generic parameter fixes which state type a handler works on. CurrentState is only set in
    /// the constructor, so a handler never changes its own state. Any new state is given back as a
    /// return value.
    /// </summary>
    public abstract class StateHandler<T> : IStateHandler where T : DrawingEditorState
    {
        protected readonly StateContext context;

        protected T CurrentState
        {
            get;
            private set;
        }
        
        public StateHandler(T currentState, StateContext context)
        {
            CurrentState = currentState;
            this.context = context;
        }

        /// <summary>
        /// Returning CurrentState means the event is ignored and the editor stays in the same
        /// state.
        /// </summary>
        public virtual DrawingEditorState MouseDown(Point point)
        {
            return CurrentState;
        }

        public virtual DrawingEditorState MouseUp(Point point)
        {
            return CurrentState;
        }

        public virtual DrawingEditorState MouseMove(Point point)
        {
            return CurrentState;
        }

        public virtual DrawingEditorState KeyDown(Key key)
        {
            return CurrentState;
        }

        public virtual DrawingEditorState TextInput(string text)
        {
            return CurrentState;
        }
    }

    /// <summary>
    /// The fields are readonly. The Func members are invoked at each use, not stored as values, so
    /// a handler reading screenToDrawing() gets whatever the delegate returns at that moment.
    /// </summary>
    public class StateContext
    {
        public readonly ICanAnimate2.Model.Project project;
        public readonly ICanAnimate2.Model.DrawingTrack track;
        /// <summary>
        /// The frame is fixed for the life of the context; every handler reads and writes objects
        /// at this frame.
        /// </summary>
        public readonly int frame;
        public readonly Func<IEnumerable<ICanAnimate2.Model.DrawingObject>> objectsForFrame;
        public readonly Func<Matrix> screenToDrawing;
        public readonly Func<IEnumerable<ICanAnimate2.Model.DrawingObject>, Rect> bounds;
        /// <summary>
        /// Handlers test these rectangles against the raw screen mouse point, and the index of the
        /// one hit is passed to anchorForHandle.
        /// </summary>
        public readonly Func<Rect, Rect[]> handlesForBounds;
        public readonly Func<Rect, int, Point> anchorForHandle;
        public readonly Func<IEnumerable<ICanAnimate2.Model.DrawingObject>, IList<Rect>> vertexHandles;
        public readonly ICanAnimate2.Model.AppCommands commands;

        public StateContext(
            ICanAnimate2.Model.Project project,
            ICanAnimate2.Model.DrawingTrack track,
            int frame,
            Func<IEnumerable<ICanAnimate2.Model.DrawingObject>> objectsForFrame,
            Func<Matrix> screenToDrawing,
            Func<IEnumerable<ICanAnimate2.Model.DrawingObject>, Rect> bounds,
            Func<Rect, Rect[]> handlesForBounds,
            Func<Rect, int, Point> anchorForHandle,
            Func<IEnumerable<ICanAnimate2.Model.DrawingObject>, IList<Rect>> vertexHandles,
            ICanAnimate2.Model.AppCommands commands
            )
        {
            this.project = project;
            this.track = track;
            this.frame = frame;
            this.objectsForFrame = objectsForFrame;
            this.screenToDrawing = screenToDrawing;
            this.bounds = bounds;
            this.handlesForBounds = handlesForBounds;
            this.anchorForHandle = anchorForHandle;
            this.vertexHandles = vertexHandles;
            this.commands = commands;
        }
    }
}
