using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Answers the questions the views ask about the application and the document, as AppCommands
    /// carries out their actions. The capture and audio questions are in the other part of the
    /// class.
    /// </summary>
    public partial class AppQueries
    {
        ApplicationModel appModel;
        public AppQueries(ApplicationModel appModel)
        {
            this.appModel = appModel;
        }

        /// <summary>
        /// Starting a tween makes an object shown on the frame last to the end of the track; an
        /// object that already does gains nothing.
        /// </summary>
        public static bool ObjectCanStartTween(DrawingObject obj, int frame)
        {
            return obj.ShowOnFrame(frame) && obj.FrameSpan != int.MaxValue;
        }

        public bool CanStartTweenOn(IEnumerable<DrawingObject> objects, int frame)
        {
            return objects.Any(x => ObjectCanStartTween(x, frame));
        }

        /// <summary>
        /// True when an object does not already end on the frame, the objects that
        /// AppCommands.DrawingEndTween changes.
        /// </summary>
        public bool CanEndTweenOn(IEnumerable<DrawingObject> objects, int frame)
        {
            return objects.Any(x => x.StartFrame + x.FrameSpan != frame + 1);
        }

        /// <summary>
        /// AppCommands.GroupDrawingObjects makes a new group unless the selection is already one
        /// root group or a single loose object, so it takes two of these things together.
        /// </summary>
        public bool CanGroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            var rootGroups = objects.Select(track.RootGroupOf).ToList();
            return rootGroups.Count(x => x == null) + rootGroups.Where(x => x != null).Distinct().Count() > 1;
        }

        public bool CanUngroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            return objects.Any(x => track.RootGroupOf(x) != null);
        }

        /// <summary>
        /// The objects shown on the frame, bottom first, in the track's stacking order.
        /// </summary>
        public IEnumerable<DrawingObject> DrawingObjectsForFrame(DrawingTrack track, int frame)
        {
            return track.Objects.Where(x => x.ShowOnFrame(frame));
        }

        /// <summary>
        /// The frame indices of the track whose thumbnails are to be redrawn, as they are
        /// invalidated.
        /// </summary>
        public IObservable<int> ThumbInvalidationsForTrack(Track track)
        {
            return appModel.ScreenState.ViewModelMessaging.ThumbInvalidated
                .Where(x => x.Item1 == track)
                .Select(x => x.Item2);
        }

        /// <summary>
        /// Loads one of the preview images the library saved in the project folder. The image is
        /// copied, so the file is not held open.
        /// </summary>
        public Bitmap GetProjectPreviewFrame(string previewFrame, ProjectPreview preview)
        {
            using (var image = Image.FromFile(Path.Combine(preview.ProjectFolder, previewFrame)))
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// The first frame of the clip at the given size; the caller disposes it.
        /// </summary>
        public Bitmap RenderClipThumbnail(Project project, Clip clip, int width, int height)
        {
            var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            appModel.MediaRendering.RenderController.RenderClipFrame(bitmap, project, clip, 0, false);
            return bitmap;
        }
    }
}
