/*
 * Keeps two playback bitmaps: a System.Drawing bitmap to draw into and a WPF WriteableBitmap to
 * display. Both are sized from a 640×480 base shrunk to the project's aspect ratio.
 * UpdateAspectRatio must run before the first BeginRender. Each frame is drawn between BeginRender
 * and EndRender, and EndRender copies the pixels into the WPF bitmap and shows it. Ending the
 * lifetime disposes the drawing bitmap, after which BeginRender throws.
 */
using System;
using System.Windows;
using System.Threading;
using ICanAnimate2.View;
using ICanAnimate2.Imaging;

using D = System.Drawing;
using W = System.Windows.Media.Imaging;
using System.Windows.Media.Imaging;


namespace ICanAnimate2.Controllers.EditorCtrl
{
    public class PlaybackViewController
    {
        static readonly Size BaseRenderTargetSize = new Size(640, 480); // base resolution is 640x480 in 4:3

        private ClipView clipView;
        private D.Bitmap playbackImage;
        private WriteableBitmap playbackWpfImage;

        public PlaybackViewController(CancellationToken lifetime, ClipView clipView)
        {
            this.clipView = clipView;
            lifetime.Register(() =>
                {
                    if (playbackImage != null)
                    {
                        playbackImage.Dispose();
                        playbackImage = null;
                    }
                });
        }

        public void Clear()
        {
            clipView.playbackView.Source = null;
        }

        /// <summary>
        /// Every call returns the same bitmap until the next resize. Callers draw into it, then
        /// call EndRender.
        /// </summary>
        public D.Bitmap BeginRender()
        {
            if (playbackImage == null)
                throw new InvalidOperationException("PlaybackViewController is either not initialized or its lifetime has ended");

            return playbackImage;
        }

        public void EndRender()
        {
            playbackImage.CopyPixels32(playbackWpfImage);
            // The same WriteableBitmap is assigned every frame; it is replaced only when the
            // aspect ratio changes.
            clipView.playbackView.Source = playbackWpfImage;
        }

        private void UpdatePlaybackSize(int width, int height)
        {
            // The old drawing bitmap is disposed before the new pair is allocated, so a resize
            // discards the previous frame.
            if (playbackImage != null)
            {
                playbackImage.Dispose();
                playbackImage = null;
            }

            playbackWpfImage = null;

            playbackImage = new D.Bitmap(width, height, D.Imaging.PixelFormat.Format32bppArgb);
            playbackWpfImage = new W.WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);
        }

        private void UpdatePreviewSize(int width, int height)
        {
            clipView.DisplayWidth.Set((double) width);
            clipView.DisplayHeight.Set((double) height);
        }

        public void UpdateAspectRatio(Size ratio)
        {
            Size shrunk = BaseRenderTargetSize.ShrinkToAspect(ratio);

            // The casts drop any fractional part of the shrunk size.
            var width = (int)shrunk.Width;
            var height = (int)shrunk.Height;

            UpdatePlaybackSize(width, height);

            // The preview display gets the same pixel size as the render target.
            UpdatePreviewSize(width, height);
        }
    }
}
