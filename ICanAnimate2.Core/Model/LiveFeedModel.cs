/*
 * Connects the capture module to the live frame buffer and supplies the signals that control the
 * camera. Each captured buffer is copied into a bitmap and stretched if its pixel shape differs
 * from the media aspect. The bitmap is then swapped into LiveFrameBuffer, and a successful swap
 * posts a LiveFrameUpdated notification to the dispatcher of the constructing thread. Two
 * observables go to the capture module. One reports whether the screen is EditClip. The other
 * reports whether playback is on or a dialog other than None, Timelapse or ProjectSettings is
 * open.
 */
using System;
using System.Drawing;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using MediaCapture;
using ICanAnimate2.Capture;
using ICanAnimate2.CaptureNew;
using ICanAnimate2.Logging;
using ICanAnimate2.ReactiveModel;
using ILogger = ICanAnimate2.Logging.ILogger;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Model for the live feed and the transforms used by the live feed.
    /// </summary>
    public class LiveFeedModel
    {
        /// <summary>
        /// Playback state; it is combined with the active dialog into the suspend signal given to
        /// the capture module.
        /// </summary>
        Value<bool> isPlaying = new Value<bool>(false);
        readonly Subject<Unit> liveFrameUpdated = new Subject<Unit>();

        public CaptureModule CaptureModule { get; private set; }
        public LiveFrameBuffer LiveFrameBuffer { get; private set; }

        public LiveFeedModel(ScreenState screenState, ILogger logger, IntPtr mainWindow)
        {
            LiveFrameBuffer = new LiveFrameBuffer();
            Func<VideoBuffer, Bitmap, Bitmap> resizeIfNeeded = (buffer, bmp) =>
                                                               {
                                                                   // Compares the width/height ratio with
                                                                   // XAspect/YAspect by cross-multiplying integers. For
                                                                   // example, 720x576 at 4:3 gives 2160 against 2304,
                                                                   // so the frame is stretched to aspect 1.333.
                                                                   bool needResize = buffer.MediaWidth * buffer.YAspect != buffer.MediaHeight * buffer.XAspect;
                                                                   double mediaAspect = (double)buffer.XAspect / buffer.YAspect;
                                                                   if (needResize)
                                                                   {
                                                                       var newImage = bmp.StretchToAspect(mediaAspect);
                                                                       // The stretched copy replaces the original, so the
                                                                       // original is disposed here and the caller owns only
                                                                       // the returned bitmap.
                                                                       bmp.Dispose();
                                                                       return newImage;
                                                                   }
                                                                   else
                                                                   {
                                                                       return bmp;
                                                                   }
                                                               };
            // Captured at construction, so the model must be built on the thread whose dispatcher
            // should receive LiveFrameUpdated.
            System.Windows.Threading.Dispatcher mainThreadDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            Action<VideoBuffer> imageBufferCallback = buffer =>
                                                      {
                                                          Bitmap bmp = new Bitmap(buffer.MediaWidth, buffer.MediaHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                                          buffer.CopyTo(bmp);
                                                          bmp = resizeIfNeeded(buffer, bmp);

                                                          // When the buffer refuses the swap, this frame is
                                                          // dropped and disposed and no update is raised.
                                                          if (!LiveFrameBuffer.ReplaceIfNotInUse(() => bmp)) // a render is still in progress. Give it some more time.
                                                          {
                                                              bmp.Dispose();
                                                              return;
                                                          }

                                                          // Posted asynchronously, so subscribers receive the
                                                          // notification on the dispatcher's thread whatever
                                                          // thread runs this callback.
                                                          mainThreadDispatcher.BeginInvoke((Action)(() => liveFrameUpdated.OnNext(Unit.unit)));
                                                      };

            var cameraPlaying = screenState.ScreenType.Select(x => x == AppScreenType.EditClip);
            // CombineLatest emits only after both sources have produced a value, then again on
            // every change of either one.
            var dialogSuspend = System.Reactive.Linq.Observable.CombineLatest(isPlaying, screenState.ObserveActiveDialog(), (playing, dialog) => playing || SuspendCamera(dialog.Item1));
            CaptureModule = new CaptureModule(cameraPlaying, dialogSuspend, logger, imageBufferCallback, mainWindow);
        }

        public void SetIsPlaying(bool value)
        {
            isPlaying.Current = value;
        }

        /// <summary>
        /// The dialogs listed here leave the camera running; any other dialog suspends it.
        /// </summary>
        static bool SuspendCamera(ModalDialog currentDialog)
        {
            switch (currentDialog)
            {
                case ModalDialog.None:
                case ModalDialog.Timelapse:
                case ModalDialog.ProjectSettings:
                    return false;

                default:
                    return true;
            }
        }

        public IObservable<Unit> LiveFrameUpdated
        {
            get { return liveFrameUpdated; }
        }
    }
}
