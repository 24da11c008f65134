using System;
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
