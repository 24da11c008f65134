/*
 * Contracts through which views pull images: ready bitmap sources, frames rendered into a caller's
 * bitmap, pages filled at an offset, and live images sized by the provider. Each contract pairs
 * the pull with an event that tells the view to pull again.
 */
using ICanAnimate2.ReactiveModel;
using System;

namespace ICanAnimate2.View
{
    public interface IImageProvider
    {
        System.Windows.Media.Imaging.BitmapSource GetImage();
        event EventHandler Invalidated;
    }

    public interface ILazyFrameProvider
    {
        event EventHandler Invalidated;
        void GetImage(System.Drawing.Bitmap buffer);
    }

    public interface IPagedImageProvider
    {
        void FillPage(System.Drawing.Bitmap page, int xOffset, int yOffset);
        int SourceWidth { get; } //-1 means no limit
        int SourceHeight { get; } //-1 means no limit
        event EventHandler InvalidateImage;
    }

    public interface ILiveImageProvider
    {
        int GetWidth();
        int GetHeight();
        bool FillImage(System.Drawing.Bitmap image);
        event Action Invalidate;
    }
}
