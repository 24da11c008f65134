using System;
using System.Windows;
using System.Windows.Media;
using ICanAnimate2.Model;
using ICanAnimate2.Rendering;

namespace ImageProcessing
{
    /// <summary>
    /// How a camera image or a captured frame is laid on a render target: the part of it that is
    /// shown and its orientation, the same for the live feed and for the stored frames, so the
    /// onion skin lines up with the camera.
    /// </summary>
    public static class ImageFx
    {
        /// <summary>
        /// The centred part of an image that has the target's aspect, in pixels: the image fills
        /// the target and the overflow is cut off evenly. A 640x480 image on a 16:9 target shows
        /// (0, 60, 640, 360).
        /// </summary>
        public static Rect FillSourceRect(int imageWidth, int imageHeight, int targetWidth, int targetHeight)
        {
            double targetAspect = (double)targetWidth / targetHeight;
            if ((double)imageWidth / imageHeight > targetAspect)
            {
                double width = imageHeight * targetAspect;
                return new Rect((imageWidth - width) / 2, 0, width, imageHeight);
            }
            double height = imageWidth / targetAspect;
            return new Rect(0, (imageHeight - height) / 2, imageWidth, height);
        }

        /// <summary>
        /// The texture transform that shows an image flipped as the transform says; Rotate180 flips
        /// both ways.
        /// </summary>
        public static Matrix TransformMatrix(CaptureFeedTransform transform)
        {
            bool flipHorizontal = transform == CaptureFeedTransform.FlipHorizontal || transform == CaptureFeedTransform.Rotate180;
            bool flipVertical = transform == CaptureFeedTransform.FlipVertical || transform == CaptureFeedTransform.Rotate180;
            return StoredRenderer.MirrorMatrix(flipHorizontal, flipVertical);
        }
    }
}
