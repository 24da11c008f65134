using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

namespace MediaCapture
{
    public unsafe class VideoBuffer : IDisposable
    {
        #region Members
        IMediaSample* pMediaSample;
        _AMMediaType* pType;
        #endregion

        #region Construction/destruction
        /// <summary>
        /// The pointers are stored as given, with no copy or added reference. They must stay valid
        /// while this buffer is read.
        /// </summary>
        public VideoBuffer(IMediaSample *pMediaSample, _AMMediaType *pType)
        {            
            this.pMediaSample = pMediaSample;
            this.pType = pType;
        }

        void ReleaseUnmanagedResources()
        {
            
        }
        #endregion

        #region Public properties
        public int MediaWidth
        {
            get
            {
                // The format block is read as a VIDEOINFOHEADER.
                tagVIDEOINFOHEADER *header = (tagVIDEOINFOHEADER *)pType->pbFormat;
                int width = header->bmiHeader.biWidth;

                // If either bitmap dimension is zero, the source rectangle is used; left 0, right
                // 640 gives 640.
                if (width == 0 || header->bmiHeader.biHeight == 0)
                    width = header->rcSource.right - header->rcSource.left;
                 
                return width;
            }
        }

        public int MediaHeight
        {
            get
            {
                tagVIDEOINFOHEADER *header = (tagVIDEOINFOHEADER *)pType->pbFormat;
                int height = header->bmiHeader.biHeight;
                
                // This is the same fallback for height; top 0, bottom 480 gives 480.
                if (header->bmiHeader.biWidth == 0 || height == 0)
                    height = header->rcSource.bottom - header->rcSource.top;
                
                // A negative biHeight marks a top-down bitmap, so -480 is reported as 480.
                return Math.Abs(height);
            }
        }

        /// <summary>
        /// The picture's aspect ratio is XAspect:YAspect. The VIDEOINFOHEADER carries no aspect
        /// ratio, so the pixels are square and the ratio is the frame's.
        /// </summary>
        public int XAspect
        {
            get { return MediaWidth; }
        }

        public int YAspect
        {
            get { return MediaHeight; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Copies the frame, 24-bit RGB rows as the grabber delivers them, into a 24bpp bitmap;
        /// when the sizes differ the overlapping part is copied.
        /// </summary>
        public void CopyTo(Bitmap bitmap)
        {
            tagVIDEOINFOHEADER *header = (tagVIDEOINFOHEADER *)pType->pbFormat;
            int height = MediaHeight;
            int stride = (MediaWidth * 3 + 3) & ~3;
            int length = pMediaSample->GetActualDataLength();
            byte *data;
            System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(pMediaSample->GetPointer(&data));

            BitmapData bits = bitmap.LockBits(
                new Rectangle(0, 0, Math.Min(MediaWidth, bitmap.Width), Math.Min(height, bitmap.Height)),
                ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < bits.Height; y++)
                {
                    // A positive biHeight is a bottom-up bitmap: its first row is the picture's last.
                    int row = header->bmiHeader.biHeight > 0 ? height - 1 - y : y;
                    if ((row + 1) * stride > length)
                        continue;
                    Buffer.MemoryCopy(data + row * stride, (byte *)bits.Scan0 + y * bits.Stride, bits.Stride, bits.Width * 3);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
        }
        #endregion

        #region Dispose pattern
        /// <summary>
        /// Releases the unmanaged resources allocated by the object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Releases the unmanaged resources allocated by the object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
