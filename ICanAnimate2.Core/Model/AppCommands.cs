/*
 * Turns user actions on capture settings, masks, drawing objects, title tables, chroma keys and
 * timeline frames into changes to the project model. Most edits go through project.CommandBuffer
 * as a pair of apply and undo actions, and BeginBlock/EndBlock group several commands into one
 * block. After a change, the affected thumbnails are invalidated through
 * ScreenState.ViewModelMessaging or MediaRendering.ThumbRenderer, and the selection is updated
 * through ViewState.SelectedTimelineItems. Frame duplication and reversal first group the selected
 * timeline items by track and then pick the stop-motion or drawing path. Some edits, such as
 * grouping, drawing-frame duplication, drawing-frame reversal and path closing, change the model
 * directly instead of going through the command buffer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICanAnimate2.Capture;
using ICanAnimate2.ReactiveModel;
using MediaCapture;
using Relational2;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Encapsulates the actions that can be done in the application and the document.
    /// </summary>
    public class AppCommands
    {
        /// <summary>
        /// Shared application model that every command reads from: the capture module, screen
        /// state, view-model messaging, thumb rendering, registration and live feed.
        /// </summary>
        ApplicationModel appModel;
        public AppCommands(ApplicationModel appModel)
        {
            this.appModel = appModel;
        }

        /// <summary>
        /// Read through ScreenState on every access, so commands always use the view state that is
        /// current at the time of the call.
        /// </summary>
        protected ViewState ViewState { get { return appModel.ScreenState.ViewState; } }

        public void SetCaptureStream(CaptureInput stream)
        {
            // Only a device from the current device list that equals stream.Stream is selected. A
            // null stream, or one whose device is no longer listed, makes FirstOrDefault return
            // null, and null is passed on as the selection.
            appModel.CaptureModule.SetSelectedCaptureStream(
                appModel.CaptureModule.GetCurrentDevices().FirstOrDefault(x => stream != null && x == stream.Stream)
            );
        }

        public void SetCaptureStreamFormat(CaptureInputFormat? format)
        {
            // With no stream selected the call does nothing, because there is no list of supported
            // formats to match against.
            var stream = appModel.CaptureModule.GetCurrentSelectedCaptureStream();
            if (stream != null)
            {
                // A format matches when its width, height and compression all equal the requested
                // ones. A null request matches nothing.
                Func<StreamFormat, CaptureInputFormat?, bool> predicate =
                    (streamFormat, captureInputFormat) =>
                {
                    if (!captureInputFormat.HasValue)
                        return false;

                    return captureInputFormat.Value.Width == streamFormat.Width &&
                        captureInputFormat.Value.Height == streamFormat.Height &&
                        captureInputFormat.Value.Compression == streamFormat.Compression;
                };

                // The first supported format that matches is selected. If none matches, including
                // when format is null, null is passed on as the selected format.
                appModel.CaptureModule.SetSelectedStreamFormat(
                    stream.SupportedFormats.Any(x => predicate(x, format)) ? 
                        stream.SupportedFormats.First(x => predicate(x, format)) : 
                        (StreamFormat?)null);
            }
        }

        public void SetCameraProperty(DeviceProperty property, double value)
        {
            appModel.CaptureModule.SetCameraProperty(property, value);
        }

        public void SetCameraPropertyIsAuto(DeviceProperty property, bool isAuto)
        {
            appModel.CaptureModule.SetCameraPropertyIsAuto(property, isAuto);
        }

        /// <summary>
        /// Thumbs are addressed by the frame's position in the track, so the frame must still be in
        /// track.Frames for the right thumb to refresh.
        /// </summary>
        private void InvalidateMask(StopMotionTrack track, Frame frame)
        {
            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, track.Frames.IndexOf(frame));
        }

        public void TransformMaskShape(MaskShape shape, Matrix matrix, StopMotionTrack track, Frame frame, Project project)
        {
            // Appending to a new identity matrix gives a copy of matrix, which is then inverted.
            // The undo action can then reverse the transform without recomputing it later.
            var inverse = new Matrix();
            inverse.Append(matrix);
            if (inverse.HasInverse)
                inverse.Invert();

            // Both the apply and the undo action refresh the thumb of the frame that owns the
            // mask, so the timeline stays in step through redo and undo.
            project.CommandBuffer.ApplyAppended(
                () =>
                {
                    shape.Transform(matrix);
                    InvalidateMask(track, frame);
                },
                () =>
                {
                    shape.Transform(inverse);
                    InvalidateMask(track, frame);
                },
                "TransformMaskShape"
            );
        }

        public void MoveMaskHandle(MaskShape shape, int handleIndex, Vector offset, StopMotionTrack track, Frame frame, Project project)
        {
            // Undo moves the same handle by the opposite offset, so a move of (5, -2) is undone by
            // (-5, 2).
            Vector inverse = -offset;
            project.CommandBuffer.ApplyAppended(
                () =>
                {
                    shape.MoveHandle(handleIndex, offset);
                    InvalidateMask(track, frame);
                },
                () =>
                {
                    shape.MoveHandle(handleIndex, inverse);
                    InvalidateMask(track, frame);
                },
                "MoveMaskHandle"
            );
        }

        /// <summary>
        /// Adds the shape to the frame's mask list as an undoable command and refreshes that
        /// frame's thumb in both directions.
        /// </summary>
        public void AddMaskShape(Frame frame, MaskShape shape, StopMotionTrack track, Project project)
        {
            project.CommandBuffer.Apply(
                () =>
                {
                    frame.MaskShapes.Add(shape);
                    InvalidateMask(track, frame);
                },
                () =>
                {
                    // Undo removes the shape only when it is still in the list, so a shape already
                    // removed by some other means does not cause an error.
                    if (frame.MaskShapes.Contains(shape))
                    {
                        frame.MaskShapes.Remove(shape);
                        InvalidateMask(track, frame);
                    }
                }
            );
        }

        /// <summary>
        /// Adds one point as an undoable command. The undo action removes the last point, so it
        /// relies on the added point still being last when undo runs.
        /// </summary>
        public void AddPolygonMaskPoint(PolygonMaskShape shape, Point newPoint, StopMotionTrack track, Frame frame, Project project)
        {
            project.CommandBuffer.Apply(
                () =>
                {
                    shape.Points.Add(newPoint);
                    InvalidateMask(track, frame);
                },
                () =>
                {
                    shape.Points.RemoveAt(shape.Points.Count - 1);
                    InvalidateMask(track, frame);
                }
            );
        }

        public void DeleteMaskShape(MaskShape shape, Frame frame, StopMotionTrack track, Project project)
        {
            project.CommandBuffer.Apply(
                () =>
                {
                    // Removal is skipped when the shape is no longer on the frame. Undo appends
                    // the shape to the end of MaskShapes rather than at its old position.
                    if (frame.MaskShapes.Contains(shape))
                    {
                        frame.MaskShapes.Remove(shape);
                        InvalidateMask(track, frame);
                    }
                },
                () =>
                {
                    frame.MaskShapes.Add(shape);
                    InvalidateMask(track, frame);
                }
            );
        }

        /// <summary>
        /// Puts the selected objects and the groups they belong to under one new top-level group.
        /// The change is made on the track directly and is not recorded in the command buffer.
        /// </summary>
        public void GroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // An empty selection changes nothing and sends no group-change notification.
            if (objects.Count() == 0) return;

            var rootGroups = new HashSet<DrawingGroup>();
            var rootObjects = new List<DrawingObject>();

            foreach (var obj in objects)
            {
                // Objects that already sit inside a group contribute their outermost group.
                // Ungrouped objects are collected one by one, and the HashSet keeps a group from
                // being added twice.
                var rootGroup = track.RootGroupOf(obj);
                if (rootGroup != null)
                    rootGroups.Add(rootGroup);
                else
                    rootObjects.Add(obj);
            }

            // No new group is made when the selection is already exactly one top-level group, or
            // exactly one loose object. For example, two objects from the same root group give one
            // group and no loose objects, so nothing changes. Two loose objects, or one loose
            // object plus one group, give a new group.
            if (!((rootObjects.Count == 0 && rootGroups.Count == 1) || (rootObjects.Count == 1 && rootGroups.Count == 0)))
            {
                var newGroup = new DrawingGroup();
                newGroup.DrawingObjects.AddRange(rootObjects);
                newGroup.Groups.AddRange(rootGroups);
                // The old root groups become children of the new group, so they are taken off the
                // track's top-level list to keep each group at one level only.
                foreach (var oldRootGroup in rootGroups)
                    track.Groups.Remove(oldRootGroup);
                track.Groups.Add(newGroup);
            }

            // The notification is sent even when no regrouping took place.
            appModel.ScreenState.DrawingState.DrawingGroupsChanged.OnNext(true);
        }

        /// <summary>
        /// Dissolves the top level of each root group that the selected objects belong to. The root
        /// group's child groups move up to the track, and its own DrawingObjects are not carried to
        /// the track's groups. Like grouping, this is not recorded in the command buffer.
        /// </summary>
        public void UngroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            var rootGroups = new HashSet<DrawingGroup>();
            foreach (var obj in objects)
            {
                var rootGroup = track.RootGroupOf(obj);
                if (rootGroup != null)
                    rootGroups.Add(rootGroup);
            }

            foreach (var oldRootGroup in rootGroups)
            {
                // Child groups are moved up before their parent is removed, so they are never
                // detached from the track.
                track.Groups.AddRange(oldRootGroup.Groups);
                track.Groups.Remove(oldRootGroup);
            }

            // The notification is sent even when no selected object was in a group.
            appModel.ScreenState.DrawingState.DrawingGroupsChanged.OnNext(true);
        }

        private IEnumerable<int> DrawingObjectFrames(DrawingObject obj, DrawingTrack track)
        {
            // The frames an object shows on, clipped to the track length. For example, StartFrame
            // 3 with FrameSpan int.MaxValue on a 10-frame track gives frames 3 to 9. StartFrame
            // must not be past the track length, because Enumerable.Range throws on a negative
            // count.
            return Enumerable.Range(obj.StartFrame, Math.Min(obj.FrameSpan, track.Length.Current - obj.StartFrame));
        }

        /// <summary>
        /// Refreshes the thumb of every frame the object covers, from its start frame to whichever
        /// comes first, the end of its span or the end of the track.
        /// </summary>
        private void InvalidateDrawingObject(DrawingTrack track, DrawingObject obj)
        {
            foreach (var frame in DrawingObjectFrames(obj, track))
            {
                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, frame);
            }
        }

        public void DrawingBringToFront(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // OrderBy reads every current index when the loop starts, before any object is moved.
            // Each object is then removed and added again in ascending order of its old position.
            var sortedObjects = objects.OrderBy(x => track.Objects.IndexOf(x));
            // The block groups every delete and add pair into one block, so the whole reorder is
            // handled as a single unit.
            project.CommandBuffer.BeginBlock();
            foreach (var item in sortedObjects)
            {
                var itemCopy = item;
                DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, item, () => InvalidateDrawingObject(track, itemCopy));
                DrawingCommands.AddDrawingObject(project.CommandBuffer, item, track, () => InvalidateDrawingObject(track, itemCopy));
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingBringForward(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // Objects are keyed by their current index, so each object must appear once and be on
            // the track. Two objects not on the track would both get -1, and ToDictionary would
            // throw on the duplicate key. The loop handles the highest index first.
            var sortedObjects = objects.ToDictionary(x => track.Objects.IndexOf(x))
                .OrderBy(x => x.Key).Reverse();
            project.CommandBuffer.BeginBlock();
            // maxPosition is the highest slot that a selected object may not pass. Each selected
            // object found already there lowers it by one, so a run of selected objects at the top
            // stays where it is. For example, with 5 objects and indices 4 and 3 selected, neither
            // moves. With indices 4 and 2 selected, only index 2 moves up.
            var maxPosition = track.Objects.Count - 1;
            foreach (var kvp in sortedObjects)
            {
                if (kvp.Key < maxPosition)
                {

                    var itemCopy = kvp.Value;
                    DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, kvp.Value, () => InvalidateDrawingObject(track, itemCopy));
                    // The object is reinserted at its old index plus one in the list that is one
                    // shorter after the delete. For example, with A B C D and B at index 1,
                    // deleting gives A C D, and inserting at 2 gives A C B D.
                    DrawingCommands.InsertDrawingObject(project.CommandBuffer, kvp.Value, kvp.Key + 1, track, () => InvalidateDrawingObject(track, itemCopy));
                }
                else
                {
                    maxPosition--;
                }
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingSendBackward(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            var sortedObjects = objects.ToDictionary(x => track.Objects.IndexOf(x))
                .OrderBy(x => x.Key);
            project.CommandBuffer.BeginBlock();
            // This is the mirror of DrawingBringForward. Objects are handled from the lowest index
            // up, and minPosition grows for each selected object already at the bottom, so a
            // selected run at index 0, 1 and so on stays where it is.
            var minPosition = 0;
            foreach (var kvp in sortedObjects)
            {
                if (kvp.Key > minPosition)
                {

                    var itemCopy = kvp.Value;
                    DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, kvp.Value, () => InvalidateDrawingObject(track, itemCopy));
                    // The object is reinserted one slot lower than its old index. For example,
                    // with A B C D and C at index 2, deleting gives A B D, and inserting at 1
                    // gives A C B D.
                    DrawingCommands.InsertDrawingObject(project.CommandBuffer, kvp.Value, kvp.Key - 1, track, () => InvalidateDrawingObject(track, itemCopy));
                }
                else
                {
                    minPosition++;
                }
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingSendToBack(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            var sortedObjects = objects.OrderBy(x => track.Objects.IndexOf(x));
            project.CommandBuffer.BeginBlock();
            // Objects go to slots 0, 1, 2 and so on in order of their old positions, so they keep
            // their relative order at the bottom. For example, with A B C D and C and D selected,
            // the result is C D A B.
            var position = 0;
            foreach (var item in sortedObjects)
            {
                var itemCopy = item;
                DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, item, () => InvalidateDrawingObject(track, itemCopy));
                DrawingCommands.InsertDrawingObject(project.CommandBuffer, item, position, track, () => InvalidateDrawingObject(track, itemCopy));
                position++;
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingStartTween(Project project, IEnumerable<DrawingObject> objects, int frame, DrawingTrack track)
        {
            // Objects that AppQueries allows to start a tween on this frame get an open-ended
            // span. Places that list an object's frames clamp int.MaxValue to the track length.
            objects.Where(x => AppQueries.ObjectCanStartTween(x, frame)).ToList().ForEach(x =>
                SetFrameSpan(project, x, int.MaxValue, track));
        }

        public void DrawingEndTween(Project project, IEnumerable<DrawingObject> objects, int frame, DrawingTrack track)
        {
            // The span is set so that the object's last frame is `frame`. For example, StartFrame
            // 4 and frame 7 give span 4, covering frames 4 to 7. Objects that already end on that
            // frame are skipped, so they add no command.
            objects.Where(x => x.StartFrame + x.FrameSpan != frame + 1).ToList().ForEach(x =>
                SetFrameSpan(project, x, frame + 1 - x.StartFrame, track));
        }

        private void SetFrameSpan(Project project, DrawingObject drawingObject, int frameSpan, DrawingTrack track)
        {
            // The old span is captured when the command is built, so undo restores the value from
            // before this change, not whatever the span is when undo runs.
            var oldFrameSpan = drawingObject.FrameSpan;
            project.CommandBuffer.Apply(() =>
                {
                    drawingObject.FrameSpan = frameSpan;
                    // Thumbs from the object's start to the end of the track are refreshed,
                    // because a span change can add or remove frames past the old end as well as
                    // the new one.
                    InvalidateToEnd(track, drawingObject.StartFrame);
                },
                () =>
                {
                    drawingObject.FrameSpan = oldFrameSpan;
                    InvalidateToEnd(track, drawingObject.StartFrame);
                });
        }

        private void InvalidateToEnd(DrawingTrack track, int start)
        {
            // Refreshes every thumb from start to the last frame of the track. For example, start
            // 6 on a 10-frame track refreshes frames 6 to 9.
            Enumerable.Range(start, track.Length.Current - start).ForEach(x =>
                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, x));
        }

        /// <summary>
        /// Shared by the property setters below. objects is enumerated again each time apply or
        /// undo runs, so callers should pass a sequence that yields the same objects each time.
        /// </summary>
        private void ModifyDrawingObjects(Project project, IEnumerable<DrawingObject> objects, Action<DrawingObject> apply, Action<DrawingObject> undo, DrawingTrack track)
        {
            project.CommandBuffer.Apply(() =>
            {
                // Every change is applied before any thumb is refreshed, so each object's thumbs
                // are redrawn once from its new state.
                objects.ForEach(apply);
                objects.ForEach(obj => InvalidateDrawingObject(track, obj));
            }, () =>
            {
                objects.ForEach(undo);
                objects.ForEach(obj => InvalidateDrawingObject(track, obj));
            });
        }

        public void DrawingSetHasLine(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, bool hasLine)
        {
            if (objects.Any())
            {
                // The old value of each object is saved in a dictionary keyed by the object before
                // anything changes. Undo then restores each object to its own earlier value. The
                // same pattern is used by the setters below, and an object listed twice makes
                // ToDictionary throw.
                var old = objects.ToDictionary(x => x, x => x.HasLine.Current);
                ModifyDrawingObjects(project, objects, obj => obj.HasLine.Current = hasLine,
                    obj => obj.HasLine.Current = old[obj], track);
            }
        }

        public void DrawingSetFillType(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, FillType fillType)
        {
            if (objects.Any())
            {
                var old = objects.ToDictionary(x => x, x => x.FillType.Current);
                ModifyDrawingObjects(project, objects, obj => obj.FillType.Current = fillType,
                    obj => obj.FillType.Current = old[obj], track);
            }
        }

        public void DrawingSetFillColor(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, Color fillColor)
        {
            if (objects.Any())
            {
                var old = objects.ToDictionary(x => x, x => x.FillColor.Current);
                ModifyDrawingObjects(project, objects, obj => obj.FillColor.Current = fillColor,
                    obj => obj.FillColor.Current = old[obj], track);
            }
        }

        public void DrawingSetLineColor(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, Color lineColor)
        {
            if (objects.Any())
            {
                var old = objects.ToDictionary(x => x, x => x.LineColor.Current);
                ModifyDrawingObjects(project, objects, obj => obj.LineColor.Current = lineColor,
                    obj => obj.LineColor.Current = old[obj], track);
            }
        }

        public void DrawingSetLineWidth(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, double lineWidth)
        {
            if (objects.Any())
            {
                var old = objects.ToDictionary(x => x, x => x.LineWidth.Current);
                ModifyDrawingObjects(project, objects, obj => obj.LineWidth.Current = lineWidth,
                    obj => obj.LineWidth.Current = old[obj], track);
            }
        }

        public void DrawingSetFillImage(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects, string imagePath)
        {
            if (objects.Any())
            {
                // The image is imported once, outside the command. Undo puts back each object's
                // old image resource but does not reverse the import itself.
                var imageResource = project.ImportDrawingImage(imagePath);
                var old = objects.ToDictionary(x => x, x => x.ImageResource.Current);
                ModifyDrawingObjects(project, objects, obj => obj.ImageResource.Current = imageResource,
                    obj => obj.ImageResource.Current = old[obj], track);
            }
        }

        public void DrawingTextSetFontFamily(Project project, DrawingTrack track, IEnumerable<TextObject> objects, string fontFamily)
        {
            if (objects.Any())
            {
                var old = objects.ToDictionary(x => x, x => x.FontFamily.Current);
                // ModifyDrawingObjects works on DrawingObject, so both actions cast back to
                // TextObject. The dictionary is keyed by TextObject, so the undo action casts
                // again to look up the old font family.
                ModifyDrawingObjects(project, objects, obj => ((TextObject)obj).FontFamily.Current = fontFamily,
                    obj => ((TextObject)obj).FontFamily.Current = old[(TextObject)obj], track);
            }
        }

        public void DrawingSetText(TextObject obj, string newText, DrawingTrack track, Project project)
        {
            var oldText = obj.Text;
            project.CommandBuffer.ApplyAppended(
                () => { obj.Text = newText; },
                () => { obj.Text = oldText; },
                "DRAWING_SET_TEXT",
                true);
            // The thumbs are refreshed here, after the command is applied, and not inside the
            // apply or undo actions.
            InvalidateDrawingObject(track, obj);
        }

        public void AddDrawingObject(Project project, DrawingObject obj, DrawingTrack track, int frame)
        {
            // The start frame is set before the add command is built, so the object already sits
            // on the right frame when it is added and its thumbs are refreshed.
            obj.StartFrame = frame;
            DrawingCommands.AddDrawingObject(project.CommandBuffer, obj, track, () => InvalidateDrawingObject(track, obj));

        }

        public void AddTextObjectAt(Project project, TextObject obj, DrawingTrack track, int frame, Point position)
        {
            // New text starts at 0.14 times its own size. Scale is applied before Translate, so
            // the offset itself is not scaled. A text point at (10, 0) ends up at (1.4, 0) plus
            // position.
            const double scale = 0.14;
            Matrix frameMatrix = new Matrix();
            frameMatrix.Scale(scale, scale);
            frameMatrix.Translate(position.X, position.Y);
            // The placement keyframe is set before the object is added, with forceAppend set to
            // true. The add command then shows the object already in place.
            DrawingSetTransform(project, obj, frame, frameMatrix, track, true);
            AddDrawingObject(project, obj, track, frame);
        }

        public void AddPathSegment(PathObject obj, Point endPoint, DrawingTrack track, Project project, bool appendToBuffer)
        {
            project.CommandBuffer.ApplyAppended(
                () =>
                {
                    // Each call adds a straight line segment ending at endPoint. Undo removes the
                    // last segment, so it relies on this segment still being last.
                    obj.Segments.Add(new LinePathSegment() { EndPoint = endPoint });
                },
                () => { obj.Segments.RemoveAt(obj.Segments.Count - 1); },
                "ADD_PATH_SEGMENT",
                true);
            // Refreshed once after the command is applied, not inside the apply or undo actions.
            InvalidateDrawingObject(track, obj);
        }

        public void DrawingClosePath(PathObject obj, DrawingTrack track)
        {
            // The closing segment runs back to StartPoint and the path is marked closed. Both
            // changes are made directly and are not recorded in the command buffer.
            obj.Segments.Add(new LinePathSegment() { EndPoint = obj.StartPoint });
            obj.IsClosed = true;
            InvalidateDrawingObject(track, obj);
        }

        public void SetTemplateValues(Project project, DrawingObject obj)
        {
            DrawingObject template = ViewState.TemplateObject;
            // Text objects take their style, and their font family, from the text template. All
            // other objects use the general template.
            if (obj is TextObject)
            {
                ((TextObject)obj).FontFamily.Current = ViewState.TemplateTextObject.FontFamily.Current;
                template = ViewState.TemplateTextObject;
            }
            obj.HasLine.Current = template.HasLine.Current;
            obj.LineWidth.Current = template.LineWidth.Current;
            obj.LineColor.Current = template.LineColor.Current;
            obj.FillType.Current = template.FillType.Current;
            obj.FillColor.Current = template.FillColor.Current;

            // The image resource is copied only when the template's fill type is Image, so objects
            // with a colour fill keep the ImageResource they already have.
            if (template.FillType.Current == FillType.Image)
            {
                obj.ImageResource.Current = template.ImageResource.Current;
            }
        }

        public void TransformDrawingObjects(Project project, IEnumerable<DrawingObject> objects, int frame, Matrix matrix, DrawingTrack track)
        {
            foreach (var obj in objects)
            {
                // Each object's matrix at this frame is read from GetKeyFrame, and the new
                // keyframe is built from it.
                var objMatrix = obj.GetKeyFrame(frame).GetMatrix();
                // Append applies matrix after the object's own transform. For example, an object
                // already scaled by 2 and then given a move of (10, 0) is moved 10 units in the
                // frame, not 20.
                objMatrix.Append(matrix);
                var newKeyFrame = new DrawingKeyFrame(objMatrix);
                var objCopy = obj;
                // Each object gets its own keyframe command at this frame, with forceAppend false.
                // objCopy gives each invalidation callback its own object.
                DrawingCommands.SetDrawingKeyframe(project.CommandBuffer, obj, newKeyFrame, frame, () => InvalidateDrawingObject(track, objCopy), false);
            }
        }

        public void DrawingSetTransform(Project project, DrawingObject obj, int frame, Matrix matrix, DrawingTrack track, bool forceAppend)
        {
            DrawingKeyFrame newKeyFrame = new DrawingKeyFrame(matrix);
            DrawingCommands.SetDrawingKeyframe(project.CommandBuffer, obj, newKeyFrame, frame, () => InvalidateDrawingObject(track, obj), forceAppend);
        }

        /// <summary>
        /// Yields, for each object in turn, the running handle count up to and including that
        /// object, paired with the object. Object handle counts of 4 and 3 give (4, A) and (7, B).
        /// Each number is one past the object's last global handle index.
        /// </summary>
        static IEnumerable<Tuple<int, DrawingObject>> NumberHandles(IEnumerable<DrawingObject> objects)
        {
            var handleOffset = 0;
            foreach (var obj in objects)
            {
                // Handles() is called again on every enumeration of this lazy sequence, so counts
                // reflect the objects at the time they are read.
                handleOffset += obj.Handles().Count;
                yield return Tuple.Create(handleOffset, obj);
            }
        }

        public void MoveDrawingVertexHandle(Project project, IEnumerable<DrawingObject> objects, int frame, int handle, Vector offset, DrawingTrack track)
        {
            var numberedObjects = NumberHandles(objects);
            // The owning object is the first whose running total is above the global handle index.
            // Handle 5 with counts 4 and 3 falls in B, because 5 is not below 4 but is below 7. An
            // index past the last handle leaves objTuple null, and nothing happens.
            var objTuple = numberedObjects.FirstOrDefault(x => handle < x.Item1);
            if (objTuple != null)
            {
                // The handle count of every object before the owner is added up to turn the global
                // index into a local one. Continuing the example, 5 - 4 gives local handle 1 of B.
                var handleStart = objects.TakeWhile(x => x != objTuple.Item2).Select(x => x.Handles().Count).Sum();
                var handleIndex = handle - handleStart;
                var matrix = objTuple.Item2.GetKeyFrame(frame).GetMatrix();
                // The screen-space offset is mapped into the object's own coordinates by the
                // inverse of its keyframe matrix, so the keyframe matrix at this frame must be
                // invertible. An object scaled by 2 turns a drag of (10, 0) into a handle move of
                // (5, 0).
                matrix.Invert();
                // Vector.Multiply ignores the matrix's translation, so only scale, rotation and
                // skew change the offset.
                var handleMovement = Vector.Multiply(offset, matrix);
                project.CommandBuffer.ApplyAppended(
                    () => objTuple.Item2.MoveHandle(handleIndex, handleMovement),
                    () => objTuple.Item2.MoveHandle(handleIndex, -handleMovement),
                    "MOVEDRAWINGVERTEXHANDLE");
                // Refreshed once after the command is applied, not inside the apply or undo
                // actions.
                InvalidateDrawingObject(track, objTuple.Item2);
            }
        }

        static DrawingTrack TrackForObject(Clip clip, DrawingObject obj)
        {
            // First throws when no drawing track in the clip holds the object, so every selected
            // object must belong to this clip.
            return clip.Tracks.OfType<DrawingTrack>().First(track => track.Objects.Contains(obj));
        }

        public void DeleteSelectedDrawingObjects(Clip clip, Project project)
        {
            // The block is opened even when nothing is selected. Each selected object's removal
            // then becomes part of one block.
            project.CommandBuffer.BeginBlock();

            DrawingState drawingState = appModel.ScreenState.DrawingState;

            if (drawingState.SelectedDrawingObjects.Current.Any())
            {
                drawingState.SelectedDrawingObjects.Current.ForEach(obj =>
                {
                    // The owning track is looked up once, when the command is built, and the same
                    // track is used by both apply and undo.
                    var track = TrackForObject(clip, obj);
                    project.CommandBuffer.Apply(() =>
                        {
                            track.Objects.Remove(obj);
                            foreach (var frame in DrawingObjectFrames(obj, track))
                            {
                                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, frame);
                            }
                        }, () =>
                        {
                            track.Objects.Add(obj);
                            foreach (var frame in DrawingObjectFrames(obj, track))
                            {
                                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, frame);
                            }
                        });
                });
                // After the deletion, the selection is cleared and the editor returns to the
                // select tool, so no tool keeps pointing at removed objects.
                drawingState.SelectedDrawingObjects.Current = Enumerable.Empty<DrawingObject>();
                drawingState.ChangeDrawingEditTool.OnNext(DrawingMode.Select);
            }

            project.CommandBuffer.EndBlock();
        }

        private void ApplyRelationChange(Relational2.Table table, int id, string field, object newValue, string tag)
        {
            // Does nothing when no project is open, because the command buffer belongs to the
            // project.
            if (appModel.ScreenState.CurrentProject == null) return;

            Project project = appModel.ScreenState.CurrentProject;

            // The old field value of the row with this id is read now, for the undo action. First
            // throws if no row has this id.
            object oldValue = table.Where(x => x.id == id).Tuples.First().Get(field);

            // Apply and undo each update only the rows whose id matches, setting the single field
            // to the new or the old value.
            project.CommandBuffer.ApplyAppended(
                () => { table.Update(x => x.id == id, RTuple.MakeSingle(field, newValue)); },
                () => { table.Update(x => x.id == id, RTuple.MakeSingle(field, oldValue)); },
                tag
            );
        }

        /// <summary>
        /// Each title setter below passes one table of the track, a field name and a tag to
        /// ApplyRelationChange. The field name must match a column of that table.
        /// </summary>
        public void SetScrollUpTitlesText(MyTitlesTrack track, int id, string text)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "text", text, "SetScrollUpTitlesText");
        }

        public void SetScrollUpTitlesTextColor(MyTitlesTrack track, int id, Color newColor)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "textColor", newColor, "SetScrollUpTitlesTextColor");
        }

        public void SetScrollUpTitlesLinesPerSecond(MyTitlesTrack track, int id, double linesPerSecond)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "linesPerSecond", linesPerSecond, "SetScrollUpTitlesLinesPerSecond");
        }

        public void SetScrollUpTitlesLinesPerScreen(MyTitlesTrack track, int id, double linesPerScreen)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "linesPerScreen", linesPerScreen, "SetScrollUpTitlesLinesPerScreen");
        }

        public void SetScrollUpTitlesFontFamily(MyTitlesTrack track, int id, string fontFamily)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "fontFamily", fontFamily, "SetScrollUpTitlesFontFamily");
        }

        public void SetCenteredTitlesText(MyTitlesTrack track, int id, string text)
        {
            ApplyRelationChange(track.CenteredTable, id, "text", text, "SetCenteredTitlesText");
        }

        public void SetCenteredTitlesTextColor(MyTitlesTrack track, int id, Color newColor)
        {
            ApplyRelationChange(track.CenteredTable, id, "textColor", newColor, "SetCenteredTitlesTextColor");
        }

        /// <summary>
        /// Value-type arguments such as TimeSpan, double and Color are boxed to object before they
        /// are stored in the table tuple.
        /// </summary>
        public void SetCenteredTitlesDuration(MyTitlesTrack track, int id, TimeSpan duration)
        {
            ApplyRelationChange(track.CenteredTable, id, "duration", duration, "SetCenteredTitlesDuration");
        }

        public void SetCenteredTitlesFontHeight(MyTitlesTrack track, int id, double fontHeight)
        {
            ApplyRelationChange(track.CenteredTable, id, "fontHeight", fontHeight, "SetCenteredTitlesFontHeight");
        }

        public void SetCenteredTitlesFontFamily(MyTitlesTrack track, int id, string fontFamily)
        {
            ApplyRelationChange(track.CenteredTable, id, "fontFamily", fontFamily, "SetCenteredTitlesFontFamily");
        }

        public void SetSubtitlesText(MyTitlesTrack track, int id, string text)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "text", text, "SetSubtitlesText");
        }

        public void SetSubtitlesTextColor(MyTitlesTrack track, int id, Color newColor)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "textColor", newColor, "SetSubtitlesTextColor");
        }

        public void SetSubtitlesDuration(MyTitlesTrack track, int id, TimeSpan duration)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "duration", duration, "SetSubtitlesDuration");
        }

        public void SetSubtitlesFontHeight(MyTitlesTrack track, int id, double fontHeight)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "fontHeight", fontHeight, "SetSubtitlesFontHeight");
        }

        public void SetSubtitlesFontFamily(MyTitlesTrack track, int id, string fontFamily)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "fontFamily", fontFamily, "SetSubtitlesFontFamily");
        }

        /// <summary>
        /// Replaces each frame's chroma-key settings with transform applied to its current
        /// settings. All the commands go in one block.
        /// </summary>
        private void ChromaKeyTransform(Project project, StopMotionTrack track, IEnumerable<Frame> frames, Func<ChromaKeySettings, ChromaKeySettings> transform)
        {
            project.CommandBuffer.BeginBlock();
            foreach (var frame in frames)
            {
                // transform receives the settings as they are when the command is built, so a
                // change to several frames keeps each frame's other values.
                FrameCommands.SetChromaKey(project.CommandBuffer, frame, 
                    transform(frame.ChromaKeySettings.Current));
            }
            project.CommandBuffer.EndBlock();

            // Thumbs are refreshed after the block closes, by each frame's current index in the
            // track. Frames not in the track would give index -1.
            frames.ForEach(x => 
               appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, track.Frames.IndexOf(x)));
        }

        public void SetFrameChromaKeyTolerance(Project project, StopMotionTrack track, IEnumerable<Frame> frames, double tolerance)
        {
            // Each chroma-key setter copies all four fields and replaces only the one it sets.
            // Colour, enabled, tolerance and smoothing are the full set of fields copied.
            ChromaKeyTransform(project,track,frames, (ck =>
                new ChromaKeySettings{Color = ck.Color, Enabled = ck.Enabled, Tolerance = tolerance, Smoothing = ck.Smoothing}));
        }

        public void SetFrameChromaKeyEnabled(Project project, StopMotionTrack track, IEnumerable<Frame> frames, bool enabled)
        {
            ChromaKeyTransform(project, track, frames, (ck =>
                new ChromaKeySettings { Color = ck.Color, Enabled = enabled, Tolerance = ck.Tolerance, Smoothing = ck.Smoothing }));
        }

        public void SetFrameChromaKeySmoothing(Project project, StopMotionTrack track, IEnumerable<Frame> frames, double smoothing)
        {
            ChromaKeyTransform(project, track, frames, (ck =>
                new ChromaKeySettings { Color = ck.Color, Enabled = ck.Enabled, Tolerance = ck.Tolerance, Smoothing = smoothing }));
        }

        public void SetFrameChromaKeyColor(Project project, StopMotionTrack track, IEnumerable<Frame> frames, Color color)
        {
            ChromaKeyTransform(project, track, frames, (ck =>
                new ChromaKeySettings { Color = color, Enabled = ck.Enabled, Tolerance = ck.Tolerance, Smoothing = ck.Smoothing }));
        }

        //After Selection: A B C* D* C D E
        //After Each:      A B C C D D E
        //At End:          A B C* D* E C D

        public void DuplicateSelectedFramesAfterSelection(Project project, Clip clip)
        {
            // The three duplicate modes share DuplicateSelectedFrames and differ only in the
            // source and destination pairs their generator yields.
            DuplicateSelectedFrames(project, clip, DuplicateAfterSelection);
        }

        public void DuplicateSelectedFramesAtEnd(Project project, Clip clip)
        {
            DuplicateSelectedFrames(project, clip, DuplicateAtEnd);
        }

        public void DuplicateSelectedFramesAfterEach(Project project, Clip clip)
        {
            DuplicateSelectedFrames(project, clip, DuplicateAfterEach);
        }

        private IEnumerable<Tuple<int,int>> DuplicateAfterSelection(IEnumerable<int> sortedSelection, int numFrames)
        {
            // Copies go right after the last selected frame, one after another. For selection C
            // and D at indices 2 and 3, the pairs are (2, 4) and (3, 5). Every source lies before
            // every destination, so inserting copies never shifts a source. Max throws on an empty
            // selection.
            int targetIndex = sortedSelection.Max() + 1;
            foreach (var index in sortedSelection)
            {
                yield return Tuple.Create(index, targetIndex);
                targetIndex++;
            }
        }

        private IEnumerable<Tuple<int, int>> DuplicateAfterEach(IEnumerable<int> sortedSelection, int numFrames)
        {
            var numAdded = 0;
            foreach (var index in sortedSelection)
            {
                // Each copy goes right after its source. The offset grows by one for each earlier
                // copy, because earlier inserts push later frames right. For C and D at 2 and 3,
                // the pairs are (2, 3) and then (4, 5), giving A B C C D D E.
                yield return Tuple.Create(index + numAdded, index + numAdded + 1);
                numAdded++;
            }
        }

        private IEnumerable<Tuple<int, int>> DuplicateAtEnd(IEnumerable<int> sortedSelection, int numFrames)
        {
            // Copies are appended after the last frame. With 5 frames and C and D selected, the
            // pairs are (2, 5) and (3, 6).
            int targetIndex = numFrames;
            foreach (var index in sortedSelection)
            {
                yield return Tuple.Create(index, targetIndex);
                targetIndex++;
            }
        }

        //takes a list of sorted source indices and produces a sequence of source index, destination index pairs
        private void DuplicateSelectedFrames(Project project, Clip clip, Func<IEnumerable<int>,int,IEnumerable<Tuple<int,int>>> duplicateFunc)
        {
            // Items are handled per track, and only stop-motion and drawing tracks are duplicated.
            // Selected items on other track types are left alone.
            if (ViewState.SelectedTimelineItems.Count > 0)
            {
                foreach (var track in ViewState.SelectedTimelineItems.GroupBy(x => x.Track))
                {
                    if (track.Key is StopMotionTrack)
                    {
                        DuplicateFramesInTrack(project, clip,
                            track.Select(x => x.Object).OfType<Frame>(),
                            (StopMotionTrack)track.Key,
                            duplicateFunc);
                    }
                    else if (track.Key is DrawingTrack)
                    {
                        DuplicateDrawingFrames(project, clip,
                            track.Select(x => x.Object).OfType<DrawingFrame>(),
                            (DrawingTrack)track.Key,
                            duplicateFunc);
                    }
                }
            }
        }

        private void DuplicateDrawingFrames(Project project, Clip clip, IEnumerable<DrawingFrame> frames, DrawingTrack track,
            Func<IEnumerable<int>, int, IEnumerable<Tuple<int, int>>> duplicateFunc)
        {
            // Drawing frames are addressed by index, and the indices are sorted because the
            // generators assume ascending order.
            var sortedSelection = frames.Select(x => x.Index).OrderBy(x => x).ToList();
            // items is a lazy sequence that is enumerated several times below. It gives the same
            // pairs each time, because each generator depends only on the sorted list and on the
            // length passed in here.
            var items = duplicateFunc(sortedSelection, track.Length.Current);

            foreach (var item in items)
            {
                // The objects visible on the source frame are copied before the gap is made,
                // because DrawingMakeGap shifts and splits objects from the target frame onward.
                var newObjects = DuplicateObjects(track, item.Item1, item.Item2);
                // Opens an empty frame at the target by pushing everything from that frame on one
                // frame later and making the track one frame longer. The copies then fill that
                // frame.
                DrawingMakeGap(track, item.Item2);
                foreach (var obj in newObjects)
                {
                    // The copies are added directly to the track's object list, and like the gap
                    // they are not recorded in the command buffer.
                    track.Objects.Add(obj);
                }
            }

            // Every frame from the earliest destination to the end of the track may have moved, so
            // all those thumbs are refreshed.
            var minIndex = items.Select(x => x.Item2).Min();
            Enumerable.Range(minIndex, track.Length.Current - minIndex).ForEach(x =>
                    appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, x));

            // The new selection is the set of destination frames, passed as a delta against the
            // current selection.
            var newSelection = items.Select(x => new SelectedTimelineObject(track, new DrawingFrame(track, x.Item2)));
            ViewState.SelectedTimelineItems.ChangesIn.OnNext(new SetDelta(newSelection, ViewState.SelectedTimelineItems));
            var maxIndex = items.Select(x => x.Item2).Max();
            // The playhead moves to just after the last copy, for example to the duration of 6
            // frames when the last copy is at index 5.
            clip.ThumbPosition.Current = clip.DurationOfFrames(maxIndex + 1);
        }

        private void DrawingMakeKeyFrameGap(DrawingObject obj, int gapFrame)
        {
            // Dictionary keys can't be changed in place, so the keyframes are copied, cleared and
            // added again. Keys at or after the gap move up by one. Keys 2, 5 and 8 with a gap at
            // 5 become 2, 6 and 9.
            var oldKeyFrames = obj.KeyFrames.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            obj.KeyFrames.Clear();
            foreach (var kvp in oldKeyFrames)
            {
                var offset = kvp.Key >= gapFrame ? 1 : 0;
                var newIndex = kvp.Key + offset;
                obj.KeyFrames.Add(newIndex, kvp.Value);
            }
        }

        /// <summary>
        /// Inserts one empty frame at gapFrame in a drawing track. Objects are shifted or split so
        /// that none covers the new frame, and the track grows by one. The changes are made
        /// directly and are not recorded in the command buffer.
        /// </summary>
        private void DrawingMakeGap(DrawingTrack track, int gapFrame)
        {
            //update ObjectStart
            foreach (var obj in track.Objects.Where(x => x.StartFrame >= gapFrame).ToList())
            {
                // Objects that start on or after the gap move one frame later along with their
                // keyframes. ToList takes a snapshot first because the loop changes the objects.
                obj.StartFrame = obj.StartFrame + 1;
                DrawingMakeKeyFrameGap(obj, gapFrame);
            }

            // These objects start before the gap and reach at least the frame just before it.
            // Objects shifted above now start after the gap, so they are not picked up here.
            foreach (var obj in track.Objects.Where(x => x.StartFrame < gapFrame && x.FrameSpan >= gapFrame - x.StartFrame).ToList())
            {
                // When the object's last frame is gapFrame - 1, or the gap is at the very end of
                // the track, no part of it lies past the gap, and only its span is set to end
                // before the gap.
                if (obj.StartFrame + obj.FrameSpan == gapFrame || gapFrame == track.Length.Current)
                {
                    //the gap is immediately next to the object, and so does not bifurcate it
                    obj.FrameSpan = gapFrame - obj.StartFrame;
                }
                else
                {
                    // Otherwise the object is split in two. The copy takes the frames from the gap
                    // onward, moved one frame later. For example, an object at frames 2 to 7 with
                    // a gap at 5 leaves 2 to 4 in the original and 6 to 8 in the copy, with frame
                    // 5 empty.
                    var newDrawingObject = obj.Copy();
                    newDrawingObject.StartFrame = gapFrame + 1;
                    DrawingMakeKeyFrameGap(newDrawingObject, gapFrame);
                    // The copy's span is the number of original frames from the gap onward. In the
                    // example, 2 + 6 - 5 gives 3.
                    newDrawingObject.FrameSpan = obj.StartFrame + obj.FrameSpan - gapFrame;
                    track.Objects.Add(newDrawingObject);
                    obj.FrameSpan = gapFrame - obj.StartFrame;
                }
            }

            // The track length grows last, so the end-of-track test above uses the old length.
            track.Length.Current = track.Length.Current + 1;
        }

        private IEnumerable<DrawingObject> DuplicateObjects(DrawingTrack track, int sourceFrame, int targetFrame)
        {
            // Every object visible on the source frame is copied as a one-frame object on the
            // target frame. Its only keyframe is the one GetKeyFrame gives for the source frame,
            // so the copy keeps that frame's pose. ToList fixes the result before the caller
            // changes the track.
            return track.Objects.Where(x => x.ShowOnFrame(sourceFrame))
                .Select(x =>
                {
                    var newObject = x.Copy();
                    var frame = x.GetKeyFrame(sourceFrame);
                    newObject.KeyFrames.Clear();
                    newObject.KeyFrames[targetFrame] = frame;
                    newObject.StartFrame = targetFrame;
                    newObject.FrameSpan = 1;
                    return newObject;
                }).ToList();
        }

        private void DuplicateFramesInTrack(Project project, Clip clip, IEnumerable<Frame> frames, StopMotionTrack track, 
            Func<IEnumerable<int>,int,IEnumerable<Tuple<int,int>>> duplicateFunc)
        {
            // Stop-motion frames are addressed by their position in track.Frames and sorted
            // ascending for the generator. The frame count passed in is the count before any copy
            // is added.
            var sortedSelection = frames.Select(x => track.Frames.IndexOf(x)).OrderBy(x => x).ToList();
            var items = duplicateFunc(sortedSelection, track.Frames.Count);

            List<Frame> newFrames = new List<Frame>();
            foreach (var item in items)
            {
                // Each copy is made from the source at its index as it stands after earlier copies
                // were inserted. The generators' index offsets account for those inserts.
                var newFrame = DuplicateFrame(track.Frames[item.Item1], project, clip, appModel);
                // When the image can't be read or the frame can't be created, that pair is skipped
                // and no frame is added for it.
                if (newFrame != null)
                {
                    newFrames.Add(newFrame);
                    // Each copy is inserted at its destination index through an undoable AddFrame
                    // command.
                    FrameCommands.AddFrame(project.CommandBuffer, newFrame, project, track, item.Item2, ViewState);
                }
            }

            // Only the copies that were actually created make up the new selection.
            ViewState.SelectedTimelineItems.ChangesIn.OnNext(new SetDelta(
                newFrames.Select(x => new SelectedTimelineObject(track, x)), ViewState.SelectedTimelineItems));

            // The playhead moves to just after the last destination index.
            var maxIndex = items.Select(x => x.Item2).Max();
            clip.ThumbPosition.Current = clip.DurationOfFrames(maxIndex + 1);
        }

        private static Frame DuplicateFrame(Frame source, Project project, Clip clip, ApplicationModel appModel)
        {
            Bitmap newBitmap;
            // Uses the raw-quality cached image of the source. Without one, no copy is made and
            // null is returned.
            var cachedImage = project.ImageCache.GetFrameImage(source, FrameQuality.Raw);
            if (cachedImage.IsNone) return null;

            using (var resource = cachedImage.Value)
            {
                // A new bitmap is made with the source's size, pixel format and resolution, so the
                // copy is independent of the cached resource disposed at the end of the using
                // block.
                newBitmap = new Bitmap(resource.Value.Width, resource.Value.Height, resource.Value.PixelFormat);
                // Matching the resolution matters because Graphics.DrawImage at a point scales by
                // the ratio of the two images' DPI. With equal DPI, each pixel maps to one pixel.
                newBitmap.SetResolution(resource.Value.HorizontalResolution, resource.Value.VerticalResolution);
                using (var graphics = Graphics.FromImage(newBitmap))
                    graphics.DrawImage(resource.Value, 0, 0);
            }

            // Returns null when the project can't create a frame from the copied bitmap.
            var newFrameOption = project.CreateFrame(newBitmap);
            if (newFrameOption.IsNone) return null;
            
            var newFrame = newFrameOption.Value;
            newFrame.CleanAperture = source.CleanAperture;
            newFrame.ProductionAperture = source.ProductionAperture;
            // The copy takes the source's apertures, chroma key and frame transform, so it looks
            // the same on the timeline.
            newFrame.ChromaKeySettings.Current = source.ChromaKeySettings.Current;
            newFrame.FrameTransform = source.FrameTransform;
            // Each mask is cloned rather than shared, so editing the copy's masks leaves the
            // source frame untouched.
            foreach (var mask in source.MaskShapes)
                newFrame.MaskShapes.Add(mask.Clone());
            return newFrame;
        }


        /// <summary>
        /// Reverses the order of the selected frames, track by track. Stop-motion frames are
        /// reordered in place, and drawing frames have their contents moved between the selected
        /// indices.
        /// </summary>
        public void ReverseSelectedFrames(Project project)
        {
            if (ViewState.SelectedTimelineItems.Count > 0)
            {
                foreach (var track in ViewState.SelectedTimelineItems.GroupBy(x => x.Track))
                {
                    if (track.Key is StopMotionTrack)
                    {
                        ReverseFramesInTrack(project, 
                            track.Select(x => x.Object).OfType<Frame>(),
                            (StopMotionTrack) track.Key);
                    }
                    else if (track.Key is DrawingTrack)
                    {
                        // Drawing frames are sorted by index before they are passed on, because
                        // the reversal pairs the i-th selected frame with the i-th one counted
                        // from the end.
                        ReverseFramesInTrack(
                            track.Select(x => x.Object).OfType<DrawingFrame>().OrderBy(x => x.Index),
                            (DrawingTrack) track.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Gives `frame` its own one-frame objects by cutting every multi-frame object visible
        /// there. Afterwards each object showing on that frame starts and ends on it. ToList takes
        /// a snapshot because the loop adds objects to the track.
        /// </summary>
        private void DrawingFreezeFrame(DrawingTrack track, int frame)
        {
            // Objects that already span one frame need no cut.
            foreach (var obj in track.Objects.Where(x => x.FrameSpan != 1 && x.ShowOnFrame(frame)).ToList())
            {
                // When the frame is the object's last frame, or the last frame of the track, the
                // object is cut into the part before the frame and a one-frame object on it.
                if (obj.StartFrame + obj.FrameSpan == frame + 1 || frame == track.Length.Current - 1)
                {
                    //intersects end
                    var newObj = obj.Copy();
                    newObj.KeyFrames.Clear();
                    newObj.KeyFrames[frame] = obj.GetKeyFrame(frame);
                    newObj.StartFrame = frame;
                    newObj.FrameSpan = 1;
                    track.Objects.Add(newObj);
                    // A keyframe is pinned at the frame before the cut, using the value computed
                    // from the full keyframe set. Keyframes from the cut onward are then dropped,
                    // so the shortened object still ends in the pose it showed there.
                    obj.KeyFrames[frame - 1] = obj.GetKeyFrame(frame - 1);
                    obj.KeyFrames.Where(x => x.Key >= frame).ToList().ForEach(x => obj.KeyFrames.Remove(x.Key));
                    obj.FrameSpan = frame - obj.StartFrame;
                } 
                else if (obj.StartFrame == frame)
                {
                    //intersects start
                    var newObj = obj.Copy();
                    newObj.KeyFrames.Clear();
                    newObj.KeyFrames[frame] = obj.GetKeyFrame(frame);
                    newObj.StartFrame = frame;
                    newObj.FrameSpan = 1;
                    track.Objects.Add(newObj);
                    // This is the start case, mirrored. The original is pinned on the next frame,
                    // drops keyframes on or before the cut, and then starts one frame later with a
                    // span one shorter.
                    obj.KeyFrames[frame + 1] = obj.GetKeyFrame(frame + 1);
                    obj.KeyFrames.Where(x => x.Key <= frame).ToList().ForEach(x => obj.KeyFrames.Remove(x.Key));
                    obj.StartFrame = frame + 1;
                    obj.FrameSpan = obj.FrameSpan - 1;
                }
                else
                {
                    //intersects middle, bifurcate
                    var newObj = obj.Copy();
                    newObj.KeyFrames.Clear();
                    newObj.KeyFrames[frame] = obj.GetKeyFrame(frame);
                    newObj.StartFrame = frame;
                    newObj.FrameSpan = 1;
                    track.Objects.Add(newObj);

                    var beforeFrame = obj.Copy();
                    // beforeFrame is a further copy that keeps the frames before the cut. It is
                    // pinned on frame - 1 and has later keyframes removed. Its span in the example
                    // is 4 - 2, which gives 2.
                    beforeFrame.KeyFrames[frame-1] = beforeFrame.GetKeyFrame(frame - 1);
                    beforeFrame.KeyFrames.Where(x => x.Key >= frame).ToList().ForEach(x => beforeFrame.KeyFrames.Remove(x.Key));
                    beforeFrame.FrameSpan = frame - obj.StartFrame;
                    track.Objects.Add(beforeFrame);

                    obj.KeyFrames[frame + 1] = obj.GetKeyFrame(frame + 1);
                    obj.KeyFrames.Where(x => x.Key <= frame).ToList().ForEach(x => obj.KeyFrames.Remove(x.Key));
                    obj.StartFrame = frame + 1;
                    // The original keeps the frames after the cut. Its span drops by the part
                    // before the cut plus the one cut frame. In the example, 6 - 2 - 1 gives 3,
                    // covering frames 5 to 7.
                    obj.FrameSpan = obj.FrameSpan - beforeFrame.FrameSpan - 1;
                }
            }
        }

        private void ReverseFramesInTrack(IEnumerable<DrawingFrame> frames, DrawingTrack track)
        {
            foreach (var frame in frames)
            {
                // Freezing every selected frame first leaves each of them with one-frame objects
                // only. Whole frame contents can then be moved by changing start frames.
                DrawingFreezeFrame(track, frame.Index);
            }

            // indices is reversed while objs is not, so the objects of the i-th selected frame
            // move to the i-th index counted from the other end. The caller gives frames in
            // timeline order.
            var indices = frames.Select(x => x.Index).Reverse().ToList();
            // Each frame's objects are gathered before any start frame changes. Looking them up
            // during the loop would pick up objects that were already moved.
            var objs = frames.Select(x => track.Objects.Where(y => y.StartFrame == x.Index).ToList()).ToList();
            for (int i = 0; i < indices.Count; i++)
            {
                foreach (var obj in objs[i])
                {
                    obj.StartFrame = indices[i];
                    // A one-frame object has its keyframe moved to its new frame, so the pose goes
                    // with it. For selected frames 2, 3 and 4, the objects of frame 2 move to 4
                    // and those of 4 move to 2.
                    if (obj.KeyFrames.Any())
                    {
                        var keyFrame = obj.KeyFrames.First().Value;
                        obj.KeyFrames.Clear();
                        obj.KeyFrames[indices[i]] = keyFrame;
                    }
                }
            }

            // Only the selected indices change, so only their thumbs are refreshed. This reversal
            // is not recorded in the command buffer.
            indices.ForEach(x => appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, x));
        }

        private void ReverseFramesInTrack(Project project, IEnumerable<Frame> frames, StopMotionTrack track)
        {
            // Frames are sorted by position and their indices saved before anything is removed.
            // Removing them later would shift the positions.
            var framesList = frames.OrderBy(x => track.Frames.IndexOf(x)).ToList();
            // The original slots, in ascending order, are the places the frames go back into.
            var frameIndices = framesList.Select(x => track.Frames.IndexOf(x)).ToList();
            framesList.Reverse();
            // The selection is cleared before the frames leave the track and is then set again to
            // the same frames below.
            ViewState.SelectedTimelineItems.Clear();
            foreach (var frame in framesList)
            {
                track.Frames.Remove(frame);
            }
            // The reversed frames go back into the ascending slots, and each insert restores the
            // positions used by later ones. For A B C D E with B and D selected, removal leaves A
            // C E, inserting D at 1 gives A D C E, and inserting B at 3 gives A D C B E.
            for (int i = 0; i < framesList.Count; i++)
            {
                track.Frames.Insert(frameIndices[i], framesList[i]);
            }

            //muck with selections because they aren't indexes
            ViewState.SelectedTimelineItems.ChangesIn.OnNext(
                new SetDelta(framesList.Select(x => new SelectedTimelineObject(track, x)), null));

            // The whole track's thumbs are refreshed. Like the drawing path, this reversal is not
            // recorded in the command buffer.
            appModel.MediaRendering.ThumbRenderer.InvalidateTrack(track);
        }

        private int TotalFrames(Project project)
        {
            int frames = 0;
            if (project.Clips.Any())
            {
                // Each clip counts as its longest stop-motion track, and these counts are added
                // together. Clips with tracks of 10 and 4 frames and a clip with 7 frames give 17.
                frames = project.Clips.Select(StopMotionFramesForClip).Sum();
            }
            return frames;
        }

        private int StopMotionFramesForClip(Clip clip)
        {
            // Aggregate with seed 0 gives 0 for a clip with no stop-motion track, where Max would
            // throw on the empty sequence.
            return clip.Tracks.OfType<StopMotionTrack>().Select(x => x.Frames.Count).Aggregate(0, Math.Max);
        }

        public void CaptureFrames(Project project, Clip clip, int numFrames)
        {
            // Without registration, capture stops once the project holds 1000 or more stop-motion
            // frames, and the NotInTrial dialog is shown instead.
            if (!(appModel.RegistrationConfig.IsRegistered()) && TotalFrames(project) >= 1000)
            {
                appModel.ScreenState.ShowDialog(ModalDialog.NotInTrial, null);
                return;
            }
            // The latest live frame is cloned once. When no frame has arrived yet, the clone is
            // null and nothing is captured.
            using (var latestFrame = appModel.LiveFeedModel.LiveFrameBuffer.CloneLatest())
            {
                if (latestFrame != null)
                {
                    project.CommandBuffer.BeginBlock();
                    for (int i = 0; i < numFrames; i++)
                    {
                        // Each captured frame gets its own Bitmap clone, so frames don't share one
                        // image.
                        var clone = (Bitmap)latestFrame.Clone();
                        var frameOption = project.CreateFrame(clone);
                        if (frameOption.IsNone)
                        {
                            // A frame that can't be created is reported as a disk error, and
                            // capturing stops.
                            appModel.AutosaveController.DiskIOError();
                            // On a disk error the frames added so far stay, as one undo block.
                            project.CommandBuffer.EndBlock();
                            return;
                        }
                        var frame = frameOption.Value;

                        //load and persist all frame choices
                        frame.ChromaKeySettings.Current = ViewState.CaptureChromaKeySettings.Current;
                        // The capture chroma key and live transform are stored on each frame, so
                        // the frame looks as it did in the live view when it was captured.
                        frame.FrameTransform = ViewState.LiveTransform.Current;

                        // All the added frames sit in one block. Capturing 3 frames in one call
                        // adds three AddFrame commands.
                        FrameCommands.AddFrame(project.CommandBuffer, frame, project, clip, ViewState);
                    }
                    project.CommandBuffer.EndBlock();

                    // The capture notification is sent only when every frame was added.
                    appModel.ScreenState.ViewModelMessaging.NotifyFrameCaptured();
                    latestFrame.Dispose();
                }
            }
        }

        public void ImportFrames(Project project, Clip clip, IEnumerable<string> fileNames)
        {
            string[] sortedFilenames = fileNames.ToArray();
            // The file names are sorted with NaturalStringComparer under the current UI culture,
            // and frames are added in that order.
            Array.Sort(sortedFilenames, new NaturalStringComparer(CultureInfo.CurrentUICulture));
            foreach (var filename in sortedFilenames)
            {
                // Each file is opened read-only and decoded into a bitmap, which is disposed once
                // the project has created a frame from it.
                using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    var bitmap = (Bitmap) Bitmap.FromStream(fileStream);
                    var frameOption = project.CreateFrame(bitmap);
                    bitmap.Dispose();
                    fileStream.Dispose();
                    // On a failed frame the import stops and a disk error is reported. Files
                    // already imported stay in the project, and no capture notification is sent.
                    if (frameOption.IsNone)
                    {
                        appModel.AutosaveController.DiskIOError();
                        return;
                    }
                    // Each imported frame is its own AddFrame command, with no enclosing block.
                    FrameCommands.AddFrame(project.CommandBuffer, frameOption.Value, project, clip, ViewState);
                }
            }

            appModel.ScreenState.ViewModelMessaging.NotifyFrameCaptured();
        }

        //delete the selected objects and change the selection to an object on the same track
        public void DeleteTimelineSelection(Project project, Clip clip, bool selectBackwards)
        {
            // The replacement selection is worked out before the selection list is cleared,
            // because DeleteTimelineItems reads the items from it.
            var newSelection = DeleteTimelineItems(project, clip, selectBackwards, ViewState.SelectedTimelineItems);
            // Clearing and then adding replaces the whole selection with the frame next to the
            // deleted ones, or with nothing.
            ViewState.SelectedTimelineItems.Clear();
            foreach (var item in newSelection)
            {
                ViewState.SelectedTimelineItems.Add(item);
            }
        }

        //delete the selected objects and return suitable objects to be selected
        public IEnumerable<SelectedTimelineObject> DeleteTimelineItems(Project project, Clip clip, bool selectBackwards, IEnumerable<SelectedTimelineObject> items)
        {
            var newSelection = new List<SelectedTimelineObject>();

            // ToList fixes the frames to delete before any of them leave the track.
            var framesToRemove = items.Select(x => x.Object).OfType<Frame>().ToList();
            if (framesToRemove.Count() > 0)
            {
                // All frames are taken from the first stop-motion track among the items, so
                // selected frames are expected to belong to that one track.
                var framesTrack = items.Select(x => x.Track).OfType<StopMotionTrack>().First();
                // The lowest deleted index is read before deletion and is used as the anchor for
                // the next selection.
                var minFrameIndex = framesToRemove.Min(x => framesTrack.Frames.IndexOf(x));

                // All frame deletions form one block, and the track's thumbs are refreshed
                // afterwards.
                project.CommandBuffer.BeginBlock();
                foreach (Frame frame in framesToRemove)
                {
                    FrameCommands.DeleteFrame(project.CommandBuffer, appModel, framesTrack, frame);
                }
                project.CommandBuffer.EndBlock();
                appModel.MediaRendering.ThumbRenderer.InvalidateTrack(framesTrack);

                // Going backwards picks the frame before the first deleted one. Otherwise the pick
                // is the frame that moved into its slot. With frames 0 to 9 and 3 and 4 deleted,
                // going forwards selects index 3, which now holds old frame 5, and going backwards
                // selects 2.
                var indexToSelect = selectBackwards ? (minFrameIndex - 1) : (minFrameIndex);
                // The index is clamped into the remaining range. When no frame is left it ends at
                // -1, and the count check below then adds no selection.
                if (indexToSelect < 0) indexToSelect = 0;
                if (indexToSelect >= framesTrack.Frames.Count) indexToSelect = framesTrack.Frames.Count - 1;
                if (framesTrack.Frames.Count > 0)
                {
                    var replacementSelection = new SelectedTimelineObject(framesTrack, framesTrack.Frames[indexToSelect]);
                    newSelection.Add(replacementSelection);
                }
            }


            // Each selected audio clip is removed from whichever audio track in the clip holds it.
            // Clips found on no track are skipped. These removals are separate commands outside
            // the frame block, and they add nothing to the new selection.
            foreach (var audioClip in items.Select(x => x.Object).OfType<AudioClip>().ToList())
            {
                var track = clip.Tracks.OfType<AudioTrack>().FirstOrDefault(x => x.AudioClips.Contains(audioClip));
                if (track != null)
                    AudioCommands.RemoveAudioClip(project.CommandBuffer, track, audioClip);
            }

            return newSelection;
        }
    }
}
