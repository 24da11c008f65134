/*
 * Builds the live camera view model: it shows the live image, reports camera status, sends error
 * reports and picks colors from the live frame. LiveProvider combines a fixed size with a render
 * callback. A new provider is published at startup and on every aspect ratio change, and each live
 * frame update invalidates only the newest provider. Status text comes from the device count and
 * the camera status together, and the report command becomes available again each time an Error
 * status arrives. Color picking reads straight from the latest live frame buffer, so there is
 * nothing to set up or free.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Drawing;

using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.Model;
using ICanAnimate2.Capture;

namespace ICanAnimate2.ViewModel.MainView
{
    /// <summary>
    /// The size is fixed at construction; a size change is handled by publishing a new provider
    /// instead.
    /// </summary>
    public class LiveProvider : View.ILiveImageProvider
    {
        int width;
        int height;
        Func<Bitmap, bool> render;

        public LiveProvider(int width, int height, Func<Bitmap, bool> render)
        {
            this.width = width;
            this.height = height;
            this.render = render;
        }

        public int GetWidth() { return width; }
        public int GetHeight() { return height; }
        public bool FillImage(Bitmap image)
        {
            // With no callback it returns false; otherwise it returns whatever the callback
            // reports.
            return render != null && render(image);
        }

        public event Action Invalidate;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void RaiseInvalidate()
        {
            if (Invalidate != null)
            {
                Invalidate();
            }
        }
    }

    public static class LiveFeedMainView
    {
        public static FRPViewModel Construct(Clip clip, Project project, ApplicationModel appModel, AppQueries queries)
        {
            var vm = new FRPViewModel() { ViewName = "LiveFeedMainView" };

            Func<Bitmap, bool> doRender = image => 
                CaptureNew.LiveFrameRenderer.RenderLiveFrame(
                    image, appModel, project, clip, queries, appModel.ScreenState.ViewState);

            // A plain Subject does not replay, so a subscriber that attaches after a provider is
            // pushed receives only later providers.
            var imageProviders = new Subject<View.ILiveImageProvider>();
            vm.RegisterOutput("LiveImageProvider", imageProviders);

            // Only the newest provider receives live frame invalidations; providers replaced by an
            // aspect ratio change get no more.
            LiveProvider latestProvider = null;
            Func<View.ILiveImageProvider> makeProvider = () => 
            {
                var size = ViewModelHelpers.GetRenderTargetSize(project);
                var provider = new LiveProvider(size.Width, size.Height, 
                    image => doRender(image));
                latestProvider = provider;
                return provider;
            };

            imageProviders.OnNext(makeProvider());

            // The emitted value is ignored; makeProvider reads the current render target size.
            vm.AddToDisposeList(project.AspectRatio.Subscribe(x => imageProviders.OnNext(makeProvider())));
            vm.AddToDisposeList(appModel.LiveFeedModel.LiveFrameUpdated.Subscribe(x => {
                if (latestProvider != null)
                {
                    latestProvider.RaiseInvalidate();
                }
            }));

            vm.RegisterOutput("ReportErrorVisibility",
                queries.CameraStatus().Select(x => x == CameraStatus.Error ?
                    System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
                    .Prime(System.Windows.Visibility.Collapsed));

            // Having no devices takes priority over an error. For example (0, Error) gives "No
            // camera", (2, Error) gives the connection error text, and (2, any other status) gives
            // null, which MessageVisibility turns into Collapsed.
            var message = queries.NumVideoDevices().CombineLatest(queries.CameraStatus(), Tuple.Create).Select(x =>
                    x.Item1 == 0 ? "No camera" :
                    x.Item2 == CameraStatus.Error ? "Error connecting to camera\nThe camera may be in use by another application" :
                    null
                );

            vm.RegisterOutput("MessageVisibility",
                message.Select(x => x == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible).Prime(System.Windows.Visibility.Collapsed));

            vm.RegisterOutput("MessageText", message);

            // Starts false, becomes true on each Error status and false after a report is sent, so
            // one report per Error emission; the same value drives the label text and is given to
            // SendReport.
            var canSendReport = new BehaviorSubject<bool>(false);
            queries.CameraStatus().Where(x => x == CameraStatus.Error).Subscribe (x => canSendReport.OnNext(true));

            vm.RegisterOutput("ReportErrorText", canSendReport.Select(x => x ? "Report this error" : "Report sent"));

            vm.RegisterCommand("SendReport", canSendReport).Subscribe(x => {
                Errors.ErrorReporting.SendLog();
                canSendReport.OnNext(false);
            });

            // color picking
            vm.RegisterConstant("StartPicking", appModel.ScreenState.ViewModelMessaging.RequestLivePickColor);

            vm.RegisterCommand("UpdatePickLocation").Subscribe(arg => {
                var pickedColor = System.Drawing.Color.Black;
                var pos = (System.Windows.Point)arg;
                var didPickColor = false;
                // pos is a fraction of the frame, so (0.25, 0.5) on a 1280x720 frame reads pixel
                // (320, 360).
                appModel.LiveFeedModel.LiveFrameBuffer.WithLatest(sample => {
                    if (sample != null)
                    {
                        pos.X *= sample.Width;
                        pos.Y *= sample.Height;
                        pickedColor = sample.GetPixel((int)pos.X, (int)pos.Y);
                        didPickColor = true;
                    }
                });

                // A color is published only if the callback ran with a non-null sample and set
                // didPickColor.
                if (didPickColor)
                {
                    appModel.ScreenState.ViewModelMessaging.LiveColorPicked.OnNext(System.Windows.Media.Color.FromArgb(
                        pickedColor.A, pickedColor.R, pickedColor.G, pickedColor.B));
                }
            });

            vm.RegisterCommand("PickOk").Subscribe (x => {
                return; // Nothing to free here at the moment.
            });
            return vm;
        }
    }
}
