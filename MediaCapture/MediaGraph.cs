using System;
using System.Windows;
using System.Windows.Interop;
using VideoEncoding;

namespace MediaCapture
{
    public abstract unsafe partial class MediaGraph : IDisposable
    {
        #region Members
        /// <summary>
        /// The hidden window instance is kept for the lifetime of the graph.
        /// </summary>
        InvisibleWindow window;
        /// <summary>
        /// These are raw COM interface pointers. The garbage collector does not track or release
        /// them, so derived graph classes share their cleanup.
        /// </summary>
        protected IGraphBuilder *graph;
        protected ICaptureGraphBuilder2 *capture;
        protected IMediaEventEx *mediaEvent;
        protected IMediaControl *mediaControl;
        bool isDisposed;
        #endregion

        #region Event raisers
        /// <summary>
        /// Called when the media has finished playing.
        /// </summary>
        protected virtual void OnComplete()
        { }

        /// <summary>
        /// Called when the media stops playing; either due to an error or
        /// because Stop() was called.
        /// </summary>
        protected virtual void OnAbort()
        { }
        #endregion

        #region Dispose pattern
        /// <summary>
        /// Disposes the object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Resources are released only on the explicit Dispose path. A call with disposing
            // false releases nothing here.
            if (disposing)
            {
                ReleaseUnmanagedResources();
            }
        }
        
        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // This keeps any declared finalizer from running after the explicit cleanup.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
