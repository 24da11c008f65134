/*
 * Builds the view model that shows the clip frame at the thumb position and lets the user pick a
 * color from it. A lazy image provider draws through RenderFrame, and any command buffer change,
 * thumb move or aspect ratio change invalidates it so the next draw renders again. Color picking
 * runs in three steps that share two captured variables, latestTag and pickImage. StartPicking
 * renders a separate bitmap and records the request tag, UpdatePickLocation reads pixels from that
 * bitmap and publishes them with the tag, and PickOk disposes the bitmap and signals that picking
 * is finished.
 */
using System;
using System.Windows.Media;
using System.Linq;
using System.Windows;
using System.Reactive;
using System.Reactive.Linq;
using System.Drawing;

using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.Model;

namespace ICanAnimate2.ViewModel.MainView
{
    public static class DisplayStoredImage
    {
        private static System.Windows.Size ToWpf(System.Drawing.Size size)
        {
            return new System.Windows.Size(size.Width, size.Height);
        }

        public static FRPViewModel Construct(AppQueries queries, Project project,
            Clip clip, ViewModelMessaging messaging, ApplicationModel appModel)
        {
            var vm = new FRPViewModel () { ViewName = "DisplayStoredImage" };

            var provider = new ConcreteLazyImageProvider(buffer => {
                RenderFrame(queries, appModel, project, clip, buffer);
            });

            // Each source is mapped to true only so the three can be merged into one stream; the
            // values themselves are ignored.
            var thingsChanged =
                project.CommandBuffer.BufferChanged.Select(x => true)
                .Merge(
                    clip.ThumbPosition.Select(x => true)
                    .Merge(
                        project.AspectRatio.Select(x => true)
                    )
                );

            vm.AddToDisposeList(thingsChanged.Subscribe(x => provider.Invalidate()));
            vm.RegisterConstant("ImageProvider", provider);

            // The emitted aspect ratio value is ignored; the size is read again from the project
            // each time.
            vm.RegisterOutput<System.Windows.Size>("SourceSize",
                    project.AspectRatio.Select(x => ToWpf(ViewModelHelpers.GetRenderTargetSize(project))));

            // COLOR PICK
            object latestTag = null;
            // Null means no picking session is active, and then UpdatePickLocation and PickOk do
            // nothing.
            Bitmap pickImage = null;
            // The Do steps run only when something subscribes to this observable, so the bitmap is
            // built per request and per subscriber.
            vm.RegisterConstant("StartPicking", 
                messaging.RequestStoredPickColor
                .Do(x => latestTag = x.Item1)
                .Do(x => 
                    {
                        var size = ViewModelHelpers.GetRenderTargetSize(project);
                        // Sized to the render target at request time, so a later aspect ratio
                        // change does not resize this bitmap.
                        pickImage = new Bitmap(size.Width, size.Height, 
                            System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        // Any other ColorPickType leaves the new bitmap as created, without
                        // rendering into it.
                        if (x.Item2 == ColorPickType.Composited)     
                        {
                            RenderFrame(queries, appModel, project, clip, pickImage);
                        }
                        else if (x.Item2 == ColorPickType.StopMotion)
                        {   
                            var time = clip.ThumbPosition.Current;
                            var frameIndex = clip.GetFrameIndex(time);
                            appModel.MediaRendering.RenderController.RenderStopMotionWithoutAlpha(pickImage, project, clip, frameIndex, FrameQuality.Thumb);
                        }
                    })
                    .Select(x => true));

            // pos is a fraction of the image size. For example, (0.5, 0.25) on 640x480 reads pixel
            // (320, 120).
            vm.RegisterCommand("UpdatePickLocation").Subscribe(arg => {
                var pos = (System.Windows.Point)arg;
                if (pickImage != null) 
                {
                    try 
                    {
                        // Truncation maps fractions to pixels, so a coordinate of exactly 1.0
                        // lands one past the edge; GetPixel then throws and the catch drops that
                        // sample.
                        pos.X *= pickImage.Width;
                        pos.Y *= pickImage.Height;
                        var pickedColor = pickImage.GetPixel((int)pos.X, (int)pos.Y);
                        // The tag from the latest StartPicking goes with the color so the receiver
                        // can match it to its request.
                        messaging.StoredColorPickChanged.OnNext(new Tuple<System.Windows.Media.Color, object>(
                            System.Windows.Media.Color.FromArgb(pickedColor.A, pickedColor.R, pickedColor.G, pickedColor.B), latestTag));
                    }
                    catch (Exception)
                    {
                        // The buffer could under rare circumstances return a smaller bitmap, if the playback is currently resizing the
                        // picture buffer. 
                    }
                }
            });

            vm.RegisterCommand("PickOk").Subscribe(x => {
                // A second PickOk, or one with no active session, sends no finished message.
                if (pickImage != null)
                {
                    pickImage.Dispose();
                    pickImage = null;
                    messaging.StoredColorPickFinished.OnNext(Unit.unit);
                }
            });
            return vm;
        }

        private static void RenderFrame(AppQueries queries, ApplicationModel appModel, Project project, Clip clip, Bitmap buffer)
        {
            // The thumb position is read when the provider draws, not when it was invalidated.
            var currentTime = clip.ThumbPosition.Current;
            var frameIndex = clip.GetFrameIndex(currentTime);
            appModel.MediaRendering.RenderController.RenderClipFrame(buffer, project, clip, frameIndex, false);
        }
    }
}
