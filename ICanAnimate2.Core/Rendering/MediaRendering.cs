using System;
using System.Drawing;
using System.Reactive.Subjects;
using AudioLib;
using ICanAnimate2.Logging;
using ICanAnimate2.Model;
using ICanAnimate2.VideoCacheing;

namespace ICanAnimate2.Rendering
{
    /// <summary>
    /// The application's renderers and the caches they draw from: one RenderController for every
    /// picture, the frames of imported videos and the timeline thumbnails. Stored frames come from
    /// the image cache of the project being drawn.
    /// </summary>
    public class MediaRendering : IFrameProvider
    {
        private readonly BehaviorSubject<bool> showPerfCounter = new BehaviorSubject<bool>(false);

        public RenderController RenderController { get; private set; }
        public VideoCache VideoCache { get; private set; }
        public ThumbRenderer ThumbRenderer { get; private set; }

        public MediaRendering(IntPtr window, bool forceSoftwareRendering, ILogger logger)
        {
            VideoCache = new VideoCache();
            RenderController = new RenderController(
                window,
                forceSoftwareRendering,
                CacheSettings.RenderTargetPoolCapacity,
                CacheSettings.BitmapPoolCapacity,
                showPerfCounter,
                this,
                (file, offset) => VideoCache.GetFrame(file, offset.TotalSeconds),
                logger);
            ThumbRenderer = new ThumbRenderer(RenderController);
        }

        /// <summary>
        /// Draws the time each render took in the corner of what it drew.
        /// </summary>
        public void ShowPerfCounter()
        {
            showPerfCounter.OnNext(true);
        }

        public void HidePerfCounter()
        {
            showPerfCounter.OnNext(false);
        }

        public Option<ResourceRef<Bitmap>> GetFrame(Project project, Frame frame, FrameQuality quality)
        {
            return project.ImageCache.GetFrameImage(frame, quality);
        }
    }
}
