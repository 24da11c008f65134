/*
 * Builds the view model for an overlay that edits the mask shapes of one stop-motion frame. One
 * BehaviorSubject holds the current editor state, and the subscribed lambdas update a plain local
 * copy of the state and of the selected shape. Each mouse and key handler filters on that copy,
 * sends the edit through AppCommands, and pushes the next state, so the state classes work as a
 * state machine for selecting, dragging, resizing, rotating, vertex editing and polygon drawing.
 * The view outputs come from that state and from command-buffer or aspect-ratio changes. Shapes
 * are hit-tested in a centered drawing space, and handles in screen pixels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ICanAnimate2.Imaging;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModelView;
using MvvmLib;
using Transitionals;

namespace ICanAnimate2.ViewModel.EditorOverlays
{
	public static class StopMotionFrameEditor
	{
		/// <summary>
		/// Side length in pixels of the four corner resize or rotate handles, also used to pad the
		/// selection outline so those handles fit inside it.
		/// </summary>
		private const double ResizeHandleSize = 12;
		private const double VertexHandleSize = 12;

		/// <summary>
		/// Reads the frame size from the thumbnail cache, wires every handler into one state
		/// subject, registers the view outputs, and returns the view model whose dispose list holds
		/// most of the subscriptions.
		/// </summary>
		public static FRPViewModel Construct(AppCommands commands, AppQueries queries, DrawingState drawingState, Frame frame, StopMotionTrack track, Project project)
		{
			// Fallback used when the cache has no thumbnail; otherwise it is replaced by the
			// image's pixel size.
			var frameSize = new Size(4, 3);
            var image = project.ImageCache.GetFrameImage(frame, FrameQuality.Thumb);
            if(image.IsSome)
            {
                frameSize = new Size(image.Value.Value.Width, image.Value.Value.Height);
                // The image is only needed for its dimensions, so it is disposed as soon as they
                // are read.
                image.Value.Dispose();
            }
            var dc = new FRPViewModel() { ViewName = "StopMotionFrameEditor" };

            var currentState = new BehaviorSubject<MaskEditorState>(new MaskStateSelect());
            MaskEditorState latestState = null;
            // BehaviorSubject replays its value on subscribe, so latestState is already the select
            // state before any handler can run.
            currentState.Subscribe(x => latestState = x);

            // Maps every state that carries a selected shape to that shape, and every other state
            // to null, so latestSelection is null whenever nothing is selected.
            var selected = currentState.Select(x => {
                if (x is MaskStateItemSelected) return ((MaskStateItemSelected)x).Shape;
                if (x is MaskStateDraggingItem) return ((MaskStateDraggingItem)x).Shape;
                if (x is MaskStateVertexItemSelected) return ((MaskStateVertexItemSelected)x).Shape;
                if (x is MaskStateResizing) return ((MaskStateResizing)x).Shape;
                if (x is MaskStateItemSelectedRotate) return ((MaskStateItemSelectedRotate)x).Shape;
                if (x is MaskStateDraggingItemRotate) return ((MaskStateDraggingItemRotate)x).Shape;
                return null;

			});

			MaskShape latestSelection = null;
			selected.Subscribe(x => latestSelection = x);

            // Switching tools keeps the current selection. For example, with a shape selected, the
            // Vertex tool gives MaskStateVertexItemSelected for it, and any tool other than Vertex
            // or Polygon gives MaskStateItemSelected.
            dc.AddToDisposeList(drawingState.ChangeMaskEditTool.Select(x =>
            {
                switch(x)
                {
                    case MaskEditTool.Vertex:
                        return latestSelection == null ? (MaskEditorState)new MaskStateVertex() : new MaskStateVertexItemSelected(latestSelection);
                    case MaskEditTool.Polygon:
						return new MaskStatePolygon();
                    default: return latestSelection == null ? (MaskEditorState)new MaskStateSelect() : new MaskStateItemSelected(latestSelection);
                }
            }).Subscribe(currentState));


            // Leaves polygon drawing untouched. Vertex-editing states fall back to the plain
            // vertex state, and every other state falls back to plain select.
            Action deselect = () => { 
				if (latestState is MaskStatePolygon || latestState is MaskStateDrawingPolygon) return;
				if (latestState is MaskStateVertexItemSelected || latestState is MaskStateVertexDraggingHandle) currentState.OnNext(new MaskStateVertex());
				else currentState.OnNext(new MaskStateSelect());
			};


			dc.RegisterCommand("KeyDown").Subscribe(vmArgs =>
			{
				var keyArgs = (KeyEventArgs)((EventParameters)vmArgs).EventArgs;

				if (keyArgs.Key == Key.Delete || keyArgs.Key == Key.Back)
				{
					// The selection must be captured first: deselect pushes a new state
					// synchronously, which sets latestSelection to null before the delete runs.
					var sel = latestSelection;
					deselect();

					// With nothing selected there is nothing to delete, and no undo step is
					// recorded.
					if (sel != null)
					{
						commands.DeleteMaskShape(sel, frame, track, project);
					}
					keyArgs.Handled = true;
				}
				else if (keyArgs.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && latestSelection != null)
				{
					// Copies a clone, not the live shape, as a one-element list, so later edits to
					// the shape do not change the clipboard. Ctrl+C does not mark the key as
					// handled.
					AppInternalClipboard.Data = Enumerable.Repeat(latestSelection.Clone(), 1).ToList();
				}
			});

			// Fires whenever an edit lands in the command buffer or the aspect ratio changes.
			var invalidateShapes = Observable.Merge(project.CommandBuffer.BufferChanged.Select(x => true), project.AspectRatio.Select(x => true));

			dc.AddToDisposeList(invalidateShapes.Subscribe(x => 
			{
				// Re-emitting the unchanged state makes every output derived from currentState,
				// such as the handles and the visibility values, recompute with the new geometry.
				currentState.OnNext(latestState);
			}));

			//Shapes
			var shapes = Observable.Merge(Observable.Repeat(GetShapes(frame, DrawingToScreen(project, frameSize)), 1),
				invalidateShapes.Select(x => GetShapes(frame, DrawingToScreen(project, frameSize))));
			// Emits one snapshot at construction, then a fresh one on each invalidation. GetShapes
			// is lazy, so the frame's shapes are read when the view enumerates the sequence.
			dc.RegisterOutput("Shapes", shapes);

			//Handles

			var vertexSelectedShape = currentState.OfType<MaskStateVertexItemSelected>().Select(x => x.Shape);
			var vertexDraggedShape = currentState.OfType<MaskStateVertexDraggingHandle>().Select(x => x.Shape);
			var vertexSelected = Observable.Merge(vertexSelectedShape, vertexDraggedShape);
			// Vertex states produce one screen rectangle per shape vertex. Every other state
			// produces an empty list, which clears the handles.
			var showHandles = Observable.Merge(currentState.Where(x => !(x is MaskStateVertexItemSelected || x is MaskStateVertexDraggingHandle)).Select(x => Enumerable.Empty<Rect>()), vertexSelected.Select(x => HandlesForShape(x, DrawingToScreen(project, frameSize))));
			dc.RegisterOutput("Handles", showHandles);
			
			//Mouse Events

			var mouseDown = dc.RegisterCommand("MouseLeftButtonDown").Select(x => MouseEventToPoint(x));
			var mouseUp = dc.RegisterCommand("MouseLeftButtonUp").Select(x => MouseEventToPoint(x));
			var mouseMove = dc.RegisterCommand("MouseMove").Select(x => MouseEventToPoint(x));


			//Selection Outline
			var selectedOutline = selected.CombineLatest(invalidateShapes, (s, inv) => s).Where(x => x != null).Select(x => Rect.Transform(x.Bounds(), DrawingToScreen(project, frameSize)));

			//Mask drawing and Vertex handle state

			dc.AddToDisposeList(mouseDown.Where(x => latestState is MaskStateVertex).Subscribe(point => 
			{
				// Each handler checks latestState when the event arrives. A handler that runs
				// earlier for the same click can change it, and a later handler then sees the new
				// state, as the polygon handlers below rely on.
				Point drawingPoint = Point.Multiply(point, ScreenToDrawing(project, frameSize));
				var selectedShape = frame.MaskShapes.FirstOrDefault(x => x.HitTest(drawingPoint));
				if (selectedShape != null) currentState.OnNext(new MaskStateVertexItemSelected(selectedShape));
				else currentState.OnNext(new MaskStateVertex());
			}));
			dc.AddToDisposeList(mouseDown.Where(x => latestState is MaskStateVertexItemSelected).Subscribe(point => 
			{
				var selectedShape = ((MaskStateVertexItemSelected)latestState).Shape;
				var handles = HandlesForShape(selectedShape, DrawingToScreen(project, frameSize));
				// Handle rectangles are in screen space, so the raw pointer position is tested
				// against them; a non-negative index means a vertex handle was hit.
				var idx = handles.IndexOf(x => x.Contains(point));
				if (idx >= 0) currentState.OnNext(new MaskStateVertexDraggingHandle(selectedShape, idx, point));
				else
				{
					Point drawingPoint = Point.Multiply(point, ScreenToDrawing(project, frameSize));
					var newShape = frame.MaskShapes.FirstOrDefault(x => x.HitTest(drawingPoint));
					if (newShape != null) currentState.OnNext(new MaskStateVertexItemSelected(newShape));
					else
					{
						currentState.OnNext(new MaskStateVertex());
					}
				}
			}));
			dc.AddToDisposeList(mouseUp.Where(x => latestState is MaskStateVertexDraggingHandle).Subscribe(point => 
			{
                currentState.OnNext(new MaskStateVertexItemSelected(((MaskStateVertexDraggingHandle)latestState).Shape));
			}));
			dc.AddToDisposeList(mouseMove.Where(x => latestState is MaskStateVertexDraggingHandle).Subscribe(point => 
			{
				var oldState = (latestState as MaskStateVertexDraggingHandle);
				// Vector.Multiply ignores the matrix translation, so only the scale applies to the
				// pointer offset. Storing the new point as LastMousePos makes each move apply just
				// the step since the previous event.
				var delta = Vector.Multiply(point - oldState.LastMousePos, ScreenToDrawing(project, frameSize));
				commands.MoveMaskHandle(oldState.Shape, oldState.HandleIndex, delta, track, frame, project);
				currentState.OnNext(new MaskStateVertexDraggingHandle(oldState.Shape, oldState.HandleIndex, point));
			}));

			//Selection

			dc.AddToDisposeList(mouseDown.Where(x => latestState is MaskStateSelect || latestState is MaskStateItemSelected).Subscribe(point => 
			{
				// With a shape already selected, the corner handles are tested before the shapes,
				// so a click on a handle starts resizing instead of selecting whatever lies under
				// it.
				if(latestState is MaskStateItemSelected)
                {
                    var shape = ((MaskStateItemSelected)latestState).Shape;
					var scaledBounds = Rect.Transform(shape.Bounds(), DrawingToScreen(project, frameSize));
                    var handles = HandlesForBounds(scaledBounds);
					for(int i = 0; i < handles.Length; ++i)
                    {
                        if(handles[i].Contains(point))
                        {
                            // The anchor is the corner opposite the grabbed handle. For example,
                            // handle 0 sits outside the top-left corner, so scaling happens about
                            // the bottom-right corner.
                            var anchor = AnchorForHandle(scaledBounds, i);
                            currentState.OnNext(new MaskStateResizing(shape, anchor, point));
                            return;
                        }
                    }
                }
				Point drawingPoint = Point.Multiply(point, ScreenToDrawing(project, frameSize));
				var newShape = frame.MaskShapes.FirstOrDefault(x => x.HitTest(drawingPoint));
				if (newShape != null) 
				{
					// suppressInvert is false only when the click lands on the shape that is
					// already selected. Only such a click, released without moving, switches to
					// rotate mode.
					var suppressInvert = !(latestState is MaskStateItemSelected && ((MaskStateItemSelected)latestState).Shape == newShape);
					currentState.OnNext(new MaskStateDraggingItem(newShape, suppressInvert, point, point));
				}
				else
				{
                    currentState.OnNext(new MaskStateSelect());
                }
			}));

			dc.AddToDisposeList(mouseDown.Where(x => latestState is MaskStateItemSelectedRotate).Subscribe(point => 
			{
                var shape = ((MaskStateItemSelectedRotate)latestState).Shape;
                var scaledBounds = Rect.Transform(shape.Bounds(), DrawingToScreen(project, frameSize));
                var handles = HandlesForBounds(scaledBounds);
                for (int i = 0; i < handles.Length; ++i)
                {
					if (handles[i].Contains(point))
					{
                        // In rotate mode the same four corner handles are used, but each one
                        // rotates about the center of the screen-space bounds.
                        var anchor = new Point(scaledBounds.X + scaledBounds.Width/2, scaledBounds.Y + scaledBounds.Height/2);
						currentState.OnNext(new MaskStateRotating(shape, anchor, point));
						return;
					}
                }
                Point drawingPoint = Point.Multiply(point, ScreenToDrawing(project, frameSize));
                var newShape = frame.MaskShapes.FirstOrDefault(x => x.HitTest(drawingPoint));
                if (newShape != null)
                {
					// Clicking a different shape starts a normal drag and ends the rotate mode.
					// Clicking the same shape keeps it, with suppressInvert false so a still click
					// toggles back.
					if(((MaskStateItemSelectedRotate)latestState).Shape != newShape) currentState.OnNext(new MaskStateDraggingItem(newShape, true, point, point));
					else currentState.OnNext(new MaskStateDraggingItemRotate(newShape, false, point, point));
                }
                else
                {
                    currentState.OnNext(new MaskStateSelect());
                }
            }));

			dc.AddToDisposeList(mouseMove.Where(x => latestState is MaskStateResizing).Subscribe(point => 
			{
				var oldState = (latestState as MaskStateResizing);
				var toDrawing = ScreenToDrawing(project, frameSize);

                var last = Point.Multiply(oldState.LastMousePos, toDrawing);
                var pt = Point.Multiply(point, toDrawing);
                var anchor = Point.Multiply(oldState.anchor, toDrawing);

				// Offsets are taken in drawing space, so the scale ratios do not depend on the
				// screen size.
				var lastDelta = last - anchor;
                var curDelta = pt - anchor;

				// Each axis scales by the ratio of the current to the previous offset from the
				// anchor. For example, anchor (0,0), last (2,1) and current (3,1) give a scale of
				// (1.5, 1). A zero previous offset leaves that axis as it is, so the shape never
				// collapses.
				var scale = new Vector(lastDelta.X == 0 ? 1 : curDelta.X / lastDelta.X, lastDelta.Y == 0 ? 1 : curDelta.Y / lastDelta.Y);
				Matrix matrix = new Matrix();
			    matrix.ScaleAt(scale.X, scale.Y, anchor.X, anchor.Y);
                commands.TransformMaskShape(oldState.Shape, matrix, track, frame, project);
				
				currentState.OnNext(new MaskStateResizing(oldState.Shape, oldState.anchor, point));
			}));

			dc.AddToDisposeList(mouseMove.Where(x => latestState is MaskStateRotating).Subscribe(point => 
			{
				var oldState = (latestState as MaskStateRotating);
				var toDrawing = ScreenToDrawing(project, frameSize);

				var last = Point.Multiply(oldState.LastMousePos, toDrawing);
				var pt = Point.Multiply(point, toDrawing);
				var anchor = Point.Multiply(oldState.anchor, toDrawing);

				var lastV = last - anchor;
				var curV = pt - anchor;
				// AngleBetween gives signed degrees, which RotateAt expects. For example, lastV
				// (1,0) and curV (0,1) give 90, and the shape turns by that step about the center.
				var angle = Vector.AngleBetween(lastV, curV);
				Matrix matrix = new Matrix();
				matrix.RotateAt(angle, anchor.X, anchor.Y);
				commands.TransformMaskShape(oldState.Shape, matrix, track, frame, project);

				currentState.OnNext(new MaskStateRotating(oldState.Shape, oldState.anchor, point));
			}));

			dc.AddToDisposeList(mouseUp.Where(x => latestState is MaskStateRotating).Subscribe(point => 
			{
				currentState.OnNext(new MaskStateItemSelectedRotate(((MaskStateRotating)latestState).Shape));
			}));

			dc.AddToDisposeList(mouseUp.Where(x => latestState is MaskStateResizing).Subscribe(point => 
			{
				currentState.OnNext(new MaskStateItemSelected(((MaskStateResizing)latestState).Shape));
			}));

			dc.AddToDisposeList(mouseUp.Where(x => latestState is MaskStateDraggingItem).Subscribe(point => 
			{
				var latest = (MaskStateDraggingItem)latestState;
				// A release within 5 pixels of the press on an already selected shape toggles to
				// rotate mode. A longer drag, or a first click on a shape, leaves the shape
				// selected for resizing.
				currentState.OnNext((point - latest.InitialMousePos).Length > 5 || latest.suppressInvert ? (MaskEditorState)new MaskStateItemSelected(latest.Shape) : new MaskStateItemSelectedRotate(latest.Shape));
			}));

			dc.AddToDisposeList(mouseUp.Where(x => latestState is MaskStateDraggingItemRotate).Subscribe(point => 
			{
				var latest = (MaskStateDraggingItemRotate)latestState;
				// The reverse toggle: a still click in rotate mode returns to resize handles,
				// while a drag keeps rotate mode.
				currentState.OnNext((point - latest.InitialMousePos).Length > 5 || latest.suppressInvert ? (MaskEditorState)new MaskStateItemSelectedRotate(latest.Shape) : new MaskStateItemSelected(latest.Shape));
            }));

			dc.AddToDisposeList(mouseMove.Where(x => latestState is MaskStateDraggingItem).Subscribe(point => 
			{
				var latest = (latestState as MaskStateDraggingItem);
				// Moves by the step since the last event only; InitialMousePos is carried forward
				// unchanged so the click-distance test on release still measures from the press.
				DoMoveShape(point, latest.LastMousePos, ScreenToDrawing(project, frameSize), commands, latest.Shape, track, frame, project);
				currentState.OnNext(new MaskStateDraggingItem(latest.Shape, latest.suppressInvert, latest.InitialMousePos, point));
			}));

			dc.AddToDisposeList(mouseMove.Where(x => latestState is MaskStateDraggingItemRotate).Subscribe(point => 
			{
				var latest = (latestState as MaskStateDraggingItemRotate);
				DoMoveShape(point, latest.LastMousePos, ScreenToDrawing(project, frameSize), commands, latest.Shape, track, frame, project);
				currentState.OnNext(new MaskStateDraggingItemRotate(latest.Shape, latest.suppressInvert, latest.InitialMousePos, point));
			}));

			//Polygon

			dc.AddToDisposeList(mouseDown.Where(x => latestState is MaskStateDrawingPolygon).Subscribe(point =>
			{
				Point drawingPoint = Point.Multiply(point, ScreenToDrawing(project, frameSize));
				var poly = (latestState as MaskStateDrawingPolygon).Shape;
				// Each click while drawing appends one point through the command buffer, and the
				// state is re-emitted with the same polygon.
				commands.AddPolygonMaskPoint(poly, drawingPoint, track, frame, project);
				currentState.OnNext(new MaskStateDrawingPolygon(poly));
			}));

			dc.AddToDisposeList(mouseDown.Where(x => latestState is MaskStatePolygon).Subscribe(point =>
			{
				// The first click creates the polygon with one point through the command buffer.
				// Later clicks append points in the drawing state, whose handler comes first so it
				// does not see the click that created the polygon.
				Point drawingPoint = Point.Multiply(point, ScreenToDrawing(project, frameSize));
				var newShape = new PolygonMaskShape();
				newShape.Points.Add(drawingPoint);
				commands.AddMaskShape(frame, newShape, track, project);
				currentState.OnNext(new MaskStateDrawingPolygon(newShape));
			}));


			//Visibility and Thickness

			var handleSize = ResizeHandleSize;
			// The selection box shows in every select, drag, resize and rotate state, while only
			// one of the two handle sets below is visible at a time.
			dc.RegisterOutput("SelectionVisibility", currentState.Select(x => x is MaskStateItemSelected || x is MaskStateDraggingItem || x is MaskStateResizing || x is MaskStateItemSelectedRotate || x is MaskStateDraggingItemRotate ? Visibility.Visible : Visibility.Collapsed));
			dc.RegisterOutput("SizeHandleVisibility", currentState.Select(x => x is MaskStateItemSelected || x is MaskStateDraggingItem ? Visibility.Visible : Visibility.Collapsed));
			dc.RegisterOutput("RotateHandleVisibility", currentState.Select(x => x is MaskStateItemSelectedRotate || x is MaskStateDraggingItemRotate ? Visibility.Visible : Visibility.Collapsed));
			// The box is widened by one handle size on every side. For example, bounds with X 100
			// and Width 50 give a left margin of 88 and a width of 74. Values are emitted only for
			// a non-null selection, after the shapes have been invalidated at least once.
			dc.RegisterOutput("SelectionMargin", selectedOutline.Select(x => new Thickness(x.X - handleSize, x.Y - handleSize,0,0)));
			dc.RegisterOutput("SelectionWidth", selectedOutline.Select(x => x.Width + handleSize*2));
			dc.RegisterOutput("SelectionHeight", selectedOutline.Select(x => x.Height + handleSize*2));

			return dc;
		}

		/// <summary>
		/// Turns the pointer step into a drawing-space translation and applies it as a transform
		/// command. For example, a 10-pixel step with a fit scale of 300 moves the shape by 1/30 in
		/// drawing units.
		/// </summary>
		private static void DoMoveShape(Point curPoint, Point lastMousePos, Matrix screenToDrawing, AppCommands commands, MaskShape shape, StopMotionTrack track, Frame frame, Project project)
		{
			var delta = Vector.Multiply(curPoint - lastMousePos, screenToDrawing);
			var matrix = new Matrix();
			matrix.Translate(delta.X, delta.Y);
			commands.TransformMaskShape(shape, matrix, track, frame, project);
		}

		/// <summary>
		/// Returns four squares just outside the corners, in the order top-left, bottom-left,
		/// bottom-right, top-right; AnchorForHandle relies on this order.
		/// </summary>
		private static Rect[] HandlesForBounds(Rect bounds)
        {
			return new[] { new Rect(bounds.X - ResizeHandleSize, bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize), 
				new Rect(bounds.X - ResizeHandleSize, bounds.Bottom, ResizeHandleSize, ResizeHandleSize), 
				new Rect(bounds.Right, bounds.Bottom, ResizeHandleSize, ResizeHandleSize), 
				new Rect(bounds.Right, bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize) };
		}

		/// <summary>
		/// Maps each handle index to the opposite corner of the bounds. Any index outside 0 to 3
		/// falls back to the top-left corner.
		/// </summary>
		private static Point AnchorForHandle(Rect bounds, int handle)
		{
			switch (handle)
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
		/// Converts each vertex to screen space and centers a square of VertexHandleSize on it. The
		/// result is lazy and in the same order as shape.Handles(), so an index from it can be
		/// passed to MoveMaskHandle.
		/// </summary>
		private static IEnumerable<Rect> HandlesForShape(MaskShape shape, Matrix drawingToScreen)
		{
			const double size = VertexHandleSize;
			foreach(var handle in shape.Handles())
			{
				var p = Point.Multiply(handle, drawingToScreen);
                yield return new Rect(p.X - size / 2, p.Y - size / 2, size, size);
			}
		}

		/// <summary>
		/// Reads the position relative to the sender, so coordinates match the overlay element that
		/// received the event.
		/// </summary>
		private static Point MouseEventToPoint(object arg)
        {
            var vmArgs = arg as EventParameters;
            var sender = vmArgs.Sender as IInputElement;
            var eventArgs = vmArgs.EventArgs as MouseEventArgs;
            return eventArgs.GetPosition(sender);
		}

		private static Size ToWPF(System.Drawing.Size size)
		{
			return new System.Windows.Size(size.Width, size.Height);
		}

		/// <summary>
		/// The exact inverse of DrawingToScreen: it removes the centering offset, divides by half
		/// the target height, and shifts so the screen center becomes (0,0). The matrix is rebuilt
		/// on each call from the current render target size.
		/// </summary>
		private static Matrix ScreenToDrawing(Project project, Size frameSize)
		{
			var screenSize = ToWPF(ViewModelHelpers.GetRenderTargetSize(project));
			var targetSize = SizeExtensions.GrowToAspect(screenSize, frameSize);
			// When the target grows past the screen size, the offset is negative so the target
			// stays centered; a target equal to the screen gives zero.
			var offset = new Vector(-(targetSize.Width - screenSize.Width) / 2, -(targetSize.Height - screenSize.Height) / 2);
			var aspectRatio = targetSize.Width / targetSize.Height;
			const double scale = 1;
			var currentFitScale = targetSize.Height / 2;
			Matrix matrix = new Matrix();
			matrix.Translate(-offset.X, -offset.Y);
			matrix.Scale(1 / currentFitScale, 1 / currentFitScale);
			// After this step, y runs from -1 at the top of the target to 1 at the bottom, and x
			// runs from -aspectRatio to aspectRatio.
			matrix.Translate(-aspectRatio, -scale); //make (0,0) the center of the screen
			return matrix;
		}

		/// <summary>
		/// Maps drawing coordinates to screen pixels. For example, if the target came out as
		/// 800×600, the aspect ratio is 4/3 and the fit scale is 300, so drawing (0,0) goes to
		/// (4/3,1), then (400,300), the center.
		/// </summary>
		public static Matrix DrawingToScreen(Project project, Size frameSize)
		{
            var screenSize = ToWPF(ViewModelHelpers.GetRenderTargetSize(project));
            var targetSize = SizeExtensions.GrowToAspect(screenSize, frameSize);
            var offset = new Vector(-(targetSize.Width - screenSize.Width) / 2, -(targetSize.Height - screenSize.Height) / 2);
			var aspectRatio = targetSize.Width / targetSize.Height;
			const double scale = 1;
			var currentFitScale = targetSize.Height / 2;
			Matrix matrix = new Matrix();
			matrix.Translate(aspectRatio, scale);
			matrix.Scale(currentFitScale, currentFitScale);
			matrix.Translate(offset.X, offset.Y);
			return matrix;
		}




        /// <summary>
        /// Yields one screen-space point list per mask shape, lazily and in frame order.
        /// </summary>
        private static IEnumerable<IList<Point>> GetShapes(Frame frame, Matrix transform)
        {
            foreach (var shape in frame.MaskShapes)
            {
                // Only polygon shapes produce output; shapes of any other type are skipped here.
                if(shape is PolygonMaskShape)
                {
                    var polygon = (PolygonMaskShape)shape;
                    yield return new PointCollection(polygon.Points.ToList().Select(x => Point.Multiply(x, transform)));
                }
            }
        }
	}
}
