/*
 * Builds the editing overlay for the drawing objects on one frame of a drawing track, driven by a
 * state machine kept in a reactive subject. Each new editor state creates a matching handler, and
 * key, text and mouse commands are passed to that handler; the state it returns is pushed back
 * only when it differs from the current one. Tool changes and outside selection changes from the
 * shared drawing state also push new states. Every output (selection box, resize and rotate
 * handles, vertex handles, rubber band, blinking caret) is derived from the state stream, and the
 * matrices at the end convert between drawing units and screen pixels.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using MvvmLib;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModelView;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
	static public class DrawingFrameEditor
	{
        /// <summary>
        /// Pixel size of each corner resize handle. It is also the margin added around the
        /// selection box, because the handles sit outside the selection bounds.
        /// </summary>
        const double ResizeHandleSize = 12.0;
        /// <summary>
        /// Vertex handles are squares of this size centred on each handle point.
        /// </summary>
        const double VertexHandleSize = 12.0;
	    static public FRPViewModel Construct(
				AppCommands commands, 
                AppQueries queries,
				DrawingState drawingState, 
				DrawingTrack track, 
				int frame, 
				Project project, 
				Clip clip, 
				ScreenState screenState)
		{
			var viewModel = new FRPViewModel() { ViewName = "DrawingFrameEditor" };

			// Queried again on every call, so handlers always see the frame's current objects, in
			// the reverse of the query's order.
			Func<IEnumerable<DrawingObject>> objectsForFrame = () =>
			{
                return queries.DrawingObjectsForFrame(track, frame).Reverse();
			};

            // State handling.
            var currentState = new BehaviorSubject<DrawingEditorState>(new DrawingStateSelect());

            // Mirrors the subject's value for changeState. The subject replays its current value
            // on subscribe, so this is set to the initial select state at once.
            DrawingEditorState latestState = null;
            currentState.Subscribe(x => latestState = x);

            // Returns true only when the handler returned a state that differs under != from the
            // current one. Handlers return the current state to mean "no change", and the false
            // result lets KeyDown fall through to its shortcuts.
            Func<DrawingEditorState, bool> changeState = newState =>
            {
                if (newState != latestState)
                {
                    currentState.OnNext(newState);
                    return true;
                }
                else
                {
                    return false;
                }
            };

            // State switching.
			IStateHandler stateHandler = null;
            // Maps each state to its selected items. States with no selection, such as the tool
            // states and plain select, map to an empty sequence, so entering them clears the
            // shared selection.
            var changeSelection = currentState
                .Select(x =>
                    x is DrawingStateItemsSelected ? ((DrawingStateItemsSelected)x).SelectedItems :
                    x is DrawingStateDragSelect ? ((DrawingStateDragSelect)x).SelectedItems :
                    x is DrawingStateDraggingItems ? ((DrawingStateDraggingItems)x).SelectedItems :
                    x is DrawingStateItemsSelectedRotate ? ((DrawingStateItemsSelectedRotate) x).SelectedItems :
                    x is DrawingStateDraggingItemsRotate ? ((DrawingStateDraggingItemsRotate)x).SelectedItems :
                    x is DrawingStateRotating ? ((DrawingStateRotating)x).SelectedItems :
                    x is DrawingStateResizing ? ((DrawingStateResizing)x).SelectedItems :
                    x is DrawingStateVertexItemsSelected ? ((DrawingStateVertexItemsSelected)x).SelectedItems :
                    x is DrawingStateVertexDraggingHandle ? ((DrawingStateVertexDraggingHandle)x).SelectedItems :
                    Enumerable.Empty<DrawingObject>()
                    );

            // Publishes the selection to the shared drawing state so code outside this editor sees
            // it.
            changeSelection.Subscribe(x => drawingState.SelectedDrawingObjects.Current = x);

            // A selection made from outside this editor switches the editor into the
            // items-selected state for those objects.
            drawingState.ChangeSelection
                .Subscribe(x => currentState.OnNext(new DrawingStateItemsSelected(x)));

			// Runs once at once for the initial state (the subject replays it) and then on every
			// change. The context hands handlers functions rather than values, so the matrices and
			// bounds are computed from the current render target size each time they are called.
			currentState.Subscribe(state => 
				{
                    var context = new StateContext(
						project,
						track,
						frame,
						objectsForFrame,
                        () => ScreenToDrawing(project),
                        items => Rect.Transform(DrawingSpaceBounds(items, frame), DrawingToScreen(project)),
                        HandlesForBounds,
                        AnchorForHandle,
                        items => VertexHandles(items, DrawingToScreen(project), frame).ToList(),
						commands);

					// Each state type gets a fresh handler built from that state and the shared
					// context. Any state left behind by the old handler is dropped.
					new SwitchType(state)
					    .Case<DrawingStateSelect>(x => stateHandler = new SelectStateHandler(x, context))
                        .Case<DrawingStateDragSelect>(x => stateHandler = new DragSelectStateHandler(x, context))
                        .Case<DrawingStateDraggingItems>(x => stateHandler = new DraggingItemsStateHandler(x, context))
                        .Case<DrawingStateItemsSelected>(x => stateHandler = new ItemsSelectedStateHandler(x, context))
                        .Case<DrawingStateItemsSelectedRotate>(x => stateHandler = new ItemsSelectedRotateStateHandler(x, context))
                        .Case<DrawingStateDraggingItemsRotate>(x => stateHandler = new DraggingItemsRotateStateHandler(x, context))
                        .Case<DrawingStateResizing>(x => stateHandler = new ResizingStateHandler(x, context))
                        .Case<DrawingStateRotating>(x => stateHandler = new RotatingStateHandler(x, context))
                        .Case<DrawingStateVertex>(x => stateHandler = new VertexStateHandler(x, context))
                        .Case<DrawingStateVertexItemsSelected>(x => stateHandler = new VertexItemsSelectedStateHandler(x, context))
                        .Case<DrawingStateVertexDraggingHandle>(x => stateHandler = new VertexDraggingHandleStateHandler(x, context))
                        .Case<DrawingStateRectangle>(x => stateHandler = new RectangleStateHandler(x, context))
                        .Case<DrawingStateRectanglePrepare>(x => stateHandler = new RectanglePrepareStateHandler(x, context))
                        .Case<DrawingStateRectangleDraw>(x => stateHandler = new RectangleDrawStateHandler(x, context))
					    .Case<DrawingStateEllipse>(x => stateHandler = new EllipseStateHandler(x, context))
                        .Case<DrawingStateEllipsePrepare>(x => stateHandler = new EllipsePrepareStateHandler(x, context))
                        .Case<DrawingStateEllipseDraw>(x => stateHandler = new EllipseDrawStateHandler(x, context))
					    .Case<DrawingStatePolygon>(x => stateHandler = new PolygonStateHandler(x, context))
					    .Case<DrawingStatePolygonDrawing>(x => stateHandler = new PolygonDrawingStateHandler(x, context))
                        .Case<DrawingStateFreehand>(x => stateHandler = new FreehandStateHandler(x, context))
                        .Case<DrawingStateFreehandDrawing>(x => stateHandler = new FreehandDrawingStateHandler(x, context))
                        .Case<DrawingStateText>(x => stateHandler = new TextStateHandler(x, context))
                        .Case<DrawingStateTextEditing>(x => stateHandler = new TextEditingStateHandler(x, context));
				});

			// The handler sees the key first. Only when it leaves the state unchanged do Delete or
			// Backspace delete the selection, and Ctrl+C copy. Because of the equality test,
			// Ctrl+C works only with Control alone, so Ctrl+Shift+C does nothing.
			viewModel.RegisterCommand("KeyDown")
				.Subscribe(vmArgs =>
				{
					var args = ((EventParameters)vmArgs).EventArgs as System.Windows.Input.KeyEventArgs;
					if (stateHandler != null)
					{
						if (changeState(stateHandler.KeyDown(args.Key)))
						{
							args.Handled = true;
						}
						else if (args.Key == System.Windows.Input.Key.Delete || args.Key == System.Windows.Input.Key.Back)
						{
                            commands.DeleteSelectedDrawingObjects(clip, project);
						}
                        else if (args.Key == System.Windows.Input.Key.C && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                        {
                            drawingState.CopyDrawingObjects(frame);
                        }
					}
				});

            // Typed characters go to the handler, which is how the text-editing state receives
            // text. The event is marked handled only if the state changed.
            viewModel.RegisterCommand("TextInput")
                .Subscribe(vmArgs =>
                {
                    var args = ((EventParameters)vmArgs).EventArgs as System.Windows.Input.TextCompositionEventArgs;
                    if (stateHandler != null &&
                        changeState(stateHandler.TextInput(args.Text)))
                    {
                        args.Handled = true;
                    }
                });

            // Mouse positions are taken relative to the element that raised the event. These
            // subscriptions go in the dispose list, so they end when the view model is disposed.
            viewModel.AddToDisposeList(viewModel.RegisterCommand("MouseLeftButtonDown")
				.Select(x => MouseEventToPoint(x))
				.Where(x => stateHandler != null)
				.Subscribe(x => changeState(stateHandler.MouseDown(x))));

			viewModel.AddToDisposeList(viewModel.RegisterCommand("MouseLeftButtonUp")
				.Select(x => MouseEventToPoint(x))
				.Where(x => stateHandler != null)
				.Subscribe(x => changeState(stateHandler.MouseUp(x))));

			viewModel.AddToDisposeList(viewModel.RegisterCommand("MouseMove")
				.Select(x => MouseEventToPoint(x))
				.Where(x => stateHandler != null)
				.Subscribe(x => changeState(stateHandler.MouseMove(x))));

			// Maps the chosen tool to that tool's starting state. Vertex edit and the default
			// (select) keep the current selection if there is one. The result goes straight into
			// the subject, and each case builds a new object, so no equality check applies here.
			viewModel.AddToDisposeList(drawingState.ChangeDrawingEditTool
				.Select<DrawingMode, DrawingEditorState>(x =>
				{
				    switch (x)
				    {
				        case DrawingMode.Rectangle:
				            return new DrawingStateRectangle();
				        case DrawingMode.Ellipse:
				            return new DrawingStateEllipse();
				        case DrawingMode.Polygon:
				            return new DrawingStatePolygon();
				        case DrawingMode.Freehand:
				            return new DrawingStateFreehand();
				        case DrawingMode.Text:
				            return new DrawingStateText();
				        case DrawingMode.VertexEdit:
				            // Example: three objects are selected when vertex edit is chosen, so
				            // the editor enters the vertex items-selected state with those three
				            // objects instead of the empty vertex state.
				            return drawingState.SelectedDrawingObjects.Current.Any() ?
				                new DrawingStateVertexItemsSelected(drawingState.SelectedDrawingObjects.Current) :
				                (DrawingEditorState)new DrawingStateVertex();
				        default:
				            return drawingState.SelectedDrawingObjects.Current.Any() ?
				                new DrawingStateItemsSelected(drawingState.SelectedDrawingObjects.Current) :
				                (DrawingEditorState)new DrawingStateSelect();
				    }
				})
                    .Subscribe(currentState));

            // Vertex handles exist only in the two vertex states that carry a selection. Every
            // other state yields an empty sequence, which clears the handles.
            var vertexSelectedItems =
                currentState
                    .Select(x => 
                        x is DrawingStateVertexItemsSelected ? ((DrawingStateVertexItemsSelected) x).SelectedItems :
                        x is DrawingStateVertexDraggingHandle ? ((DrawingStateVertexDraggingHandle) x).SelectedItems :
                        Enumerable.Empty<DrawingObject>());

			// Screen rectangles for every handle point of every selected object, recomputed on
			// each state change.
			viewModel.RegisterOutput("Handles",
                vertexSelectedItems.Select(x => VertexHandles(x, DrawingToScreen(project), frame)));

            // Update selection bounds. The buffer signal is primed, since the buffer emits only on
            // the next edit and a selection must show before one.
            var itemSelectionBounds = changeSelection
                .CombineLatest(project.CommandBuffer.BufferChanged.Select(x => true).Prime(true), (items, invalidated) => items)
                .Select(items => Rect.Transform(DrawingSpaceBounds(items.Where(x => track.Objects.Contains(x)), frame), DrawingToScreen(project)));

			// The selection box shows in every move, resize and rotate state, while the separate
			// handle outputs below choose between resize and rotate handles.
			viewModel.RegisterOutput("SelectionVisibility",
                currentState.Select(x =>
                    x is DrawingStateItemsSelected ||
                    x is DrawingStateDragSelect ||
                    x is DrawingStateDraggingItems ||
                    x is DrawingStateResizing ||
                    x is DrawingStateItemsSelectedRotate ||
                    x is DrawingStateDraggingItemsRotate ||
                    x is DrawingStateRotating).ToVisibility());

			// The resize handles show only in the plain selected and dragging states, so the
			// rotate-mode states show rotate handles instead.
			viewModel.RegisterOutput("SizeHandleVisibility",
                currentState.Select(x =>
                    x is DrawingStateItemsSelected ||
                    x is DrawingStateDraggingItems).ToVisibility());

            viewModel.RegisterOutput("RotateHandleVisibility",
                currentState.Select(x =>
                    x is DrawingStateItemsSelectedRotate ||
                    x is DrawingStateDraggingItemsRotate).ToVisibility());

			var handleSize = ResizeHandleSize;
			// The bounds of selected items still in the track are padded by one handle size on
			// each side. Example: bounds X=100, Y=50, W=200, H=80 give margin (88, 38), width 224
			// and height 104, so the corner handles fit inside the box.
			viewModel.RegisterOutput("SelectionMargin",
				itemSelectionBounds.Select(x => new Thickness(x.X - handleSize, x.Y - handleSize, 0, 0)));
			viewModel.RegisterOutput("SelectionWidth",
				itemSelectionBounds.Select(x => x.Width + handleSize * 2));
			viewModel.RegisterOutput("SelectionHeight",
				itemSelectionBounds.Select(x => x.Height + handleSize * 2));

			// Rubber band selection.
			var selectionBounds = currentState.OfType<DrawingStateDragSelect>().Select(x => new Rect(x.StartPoint, x.CurrentPoint));
			// Rect built from two points covers both whatever the drag direction, so dragging up
			// and to the left still gives a positive width and height.
			viewModel.RegisterOutput("DragSelectionVisibility", currentState.Select(x => x is DrawingStateDragSelect).ToVisibility());
			viewModel.RegisterOutput("DragSelectionMargin", selectionBounds.Select(x => new Thickness(x.X, x.Y, 0, 0)));
			viewModel.RegisterOutput("DragSelectionWidth", selectionBounds.Select(x => x.Width));
			viewModel.RegisterOutput("DragSelectionHeight", selectionBounds.Select(x => x.Height));

            // Caret.
		    var timer = ToggleObservable(Observable.Timer(DateTimeOffset.Now, TimeSpan.FromSeconds(0.5)).ObserveOn(SynchronizationContext.Current));
            // The timer starts at once and toggles every half second, observed on the
            // synchronization context captured when Construct runs. Combined with the editing
            // test, the caret blinks only while text is being edited.
            viewModel.RegisterOutput("CaretVisibility", currentState.Select(x => x is DrawingStateTextEditing).CombineLatest(timer, (x, y) => x && y).ToVisibility());
            // The four caret outputs are the two ends of one line segment, in screen pixels.
            viewModel.RegisterOutput("CaretX1", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item1.X));
            viewModel.RegisterOutput("CaretY1", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item1.Y));
            viewModel.RegisterOutput("CaretX2", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item2.X));
            viewModel.RegisterOutput("CaretY2", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item2.Y));

			return viewModel;
		}

        /// <summary>
        /// Turns each tick of the source into an alternating bool. The flag lives in the method's
        /// closure, so it belongs to the returned observable and is not reset for each new
        /// subscription.
        /// </summary>
        static IObservable<bool> ToggleObservable<T>(IObservable<T> source)
        {
            // Starts false, so the first tick emits true and the caret appears at once.
            var state = false;
            return Observable.Create<bool>(observer =>
                {
                    // Unsubscribing stops the source, so the caret timer ends with the editor.
                    return source.Subscribe(x =>
                    {
                        state = !state;
                        observer.OnNext(state);
                    });
                });
        }

        /// <summary>
        /// The caret is a vertical segment in the shape's local space, from (w, 0) to (w, 1), where
        /// w is the text width before the caret position. It goes through the shape's keyframe
        /// matrix and then to screen, so its length follows the shape's scale.
        /// </summary>
        static Tuple<Point, Point> CaretPoints(DrawingStateTextEditing state, int frame, Matrix drawingToScreen)
        {
            var width = state.Shape.GetWidth(state.CaretPosition);
            var p1 = new Point(width, 0);
            var p2 = new Point(width, 1);
            var frameMatrix = state.Shape.GetKeyFrame(frame).GetMatrix();
            var screenP1 = Point.Multiply(Point.Multiply(p1, frameMatrix), drawingToScreen);
            var screenP2 = Point.Multiply(Point.Multiply(p2, frameMatrix), drawingToScreen);
            return new Tuple<Point, Point>(screenP1, screenP2);
        }

        /// <summary>
        /// Combines each item's bounds at this frame with Rect.Union, starting from the first item.
        /// No items gives Rect.Empty rather than a zero-size rectangle at the origin.
        /// </summary>
        static System.Windows.Rect DrawingSpaceBounds(IEnumerable<DrawingObject> items, int frame)
        {
            if (!items.Any())
            {
                return Rect.Empty;
            }
            else
            {
                return items.Skip(1).Aggregate(items.First().DrawingSpaceBounds(frame), (bounds, item) => Rect.Union(bounds, item.DrawingSpaceBounds(frame)));
            }
        }

        /// <summary>
        /// Handle order is top-left, bottom-left, bottom-right, top-right, each placed outside the
        /// corner. AnchorForHandle relies on these indexes. Example: bounds (10, 20, 100, 50) put
        /// handle 0 at (-2, 8) with size 12.
        /// </summary>
        static System.Windows.Rect[] HandlesForBounds(System.Windows.Rect bounds)
        {
            return new []
                   {
                       new System.Windows.Rect(bounds.X - ResizeHandleSize, bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize),
                       new System.Windows.Rect(bounds.X - ResizeHandleSize, bounds.Bottom, ResizeHandleSize, ResizeHandleSize),
                       new System.Windows.Rect(bounds.Right, bounds.Bottom, ResizeHandleSize, ResizeHandleSize),
                       new System.Windows.Rect(bounds.Right, bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize)
                   };
        }

        /// <summary>
        /// Returns the corner opposite the dragged handle, which stays fixed while resizing.
        /// Example: handle 0 (top-left) anchors at BottomRight, which is (110, 70) for the bounds
        /// above.
        /// </summary>
        static System.Windows.Point AnchorForHandle(Rect bounds, int handle)
        {
            switch(handle)
            {
                case 0:
                    return bounds.BottomRight;
                case 1:
                    return bounds.TopRight;
                case 2:
                    return bounds.TopLeft;
                case 3:
                    return bounds.BottomLeft;
                default:
                    return bounds.TopLeft;
            }
        }

        /// <summary>
        /// Lazy iterator. Each handle point goes through its object's keyframe matrix for this
        /// frame and then to screen space. The context calls ToList on it, so handlers get a fixed
        /// list.
        /// </summary>
        static IEnumerable<System.Windows.Rect> VertexHandles(IEnumerable<DrawingObject> objects, Matrix drawingToScreen, int frame)
        {
            foreach (var drawingObject in objects)
            {
                var matrix = drawingObject.GetKeyFrame(frame).GetMatrix();
                foreach (var point in drawingObject.Handles())
                {
                    var transformed = Point.Multiply(Point.Multiply(point, matrix), drawingToScreen);
                    yield return new Rect(transformed.X - VertexHandleSize / 2, transformed.Y - VertexHandleSize / 2, VertexHandleSize, VertexHandleSize);
                }
            }
        }

        /// <summary>
        /// Converts the integer GDI size to WPF's double-based Size, so the aspect division below
        /// is not integer division.
        /// </summary>
        static Size ToWPF(System.Drawing.Size size)
        {
            return new Size(size.Width, size.Height);
        }

        /// <summary>
        /// Drawing space is 2 units tall (-1 to 1) and 2 × aspect wide, centred on the origin, with
        /// y pointing the same way as on screen. The scale is applied before the translate.
        /// Example: for 800×600, the factor is 300 and the aspect about 1.333, so pixel (0,0) maps
        /// to (-1.333, -1) and (800,600) maps to (1.333, 1).
        /// </summary>
        static public Matrix ScreenToDrawing(Project project)
        {
            var size = ToWPF(ViewModelHelpers.GetRenderTargetSize(project));
            var aspect = size.Width / size.Height; // i.e. how much is X scaled by relative to Y?
            var vScale = 1.0;
            var retVal = new Matrix();
            var factor = size.Height / 2.0;
            retVal.Scale(1.0 / factor, 1.0 / factor);
            retVal.Translate(-aspect, -vScale);
            return retVal;
        }

        /// <summary>
        /// Inverse of ScreenToDrawing: translate first, then scale. Example: for 800×600, the
        /// drawing origin (0,0) becomes (1.333, 1) and then pixel (400, 300), the centre of the
        /// render target.
        /// </summary>
        static public Matrix DrawingToScreen(Project project)
        {
            var size = ToWPF(ViewModelHelpers.GetRenderTargetSize(project));
            var aspect = size.Width / size.Height; // i.e. how much is X scaled relative to Y?
            var vScale = 1.0;
            var retVal = new Matrix();
            var factor = size.Height / 2.0;
            retVal.Translate(aspect, vScale); // Translate to top left corner.
            retVal.Scale(factor, factor);// Scale from [-1,-1] to to [2,2].
            return retVal;
        }

        /// <summary>
        /// Expects the command argument to be EventParameters carrying mouse event args and an
        /// input element as sender.
        /// </summary>
        static Point MouseEventToPoint(object arg)
		{
			var mouseEventArgs = (arg as EventParameters).EventArgs as System.Windows.Input.MouseEventArgs;
			var senderElement = (System.Windows.IInputElement)(arg as EventParameters).Sender;
			return mouseEventArgs.GetPosition(senderElement);
		}
	}
}
