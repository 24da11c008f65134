using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Threading;

namespace VideoEncoding
{
    public enum VideoType
    {
        Asf = 0,
        DvAvi = 1,
        UncompressedAvi = 2,
    }

    /// <summary>
    /// Marshalled as a one-byte bool so native callers read it as a C++ bool.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool FillVideoBufferDelegate(System.Drawing.Bitmap buffer);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool FillAudioBufferDelegate(MediaBuffer buffer);

    /// <summary>
    /// Signature matches what InvisibleWindow passes: message, 32-bit wParam and 32-bit lParam.
    /// </summary>
    public delegate void WndProcDelegate(UInt32 msg, UInt32 wParam, Int32 lParam);

    /// <summary>
    /// An interface for constructing and encoding a video from a series of images and sounds.
    /// </summary>
    public class VideoEncoder
    {
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe delegate bool FillAudioBufferThunkDelegate(IntPtr tag, IntPtr data, Int32* numBytes);

        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool QueryFrameDelegate(IntPtr tag, IntPtr data, Int32 numBytes);

        unsafe private IGraphBuilder* graphBuilder;

        unsafe private ICaptureGraphBuilder2* captureGraphBuilder;

        unsafe private IVideoWindow* videoWindow;

        unsafe private IMediaControl* mediaControl;
        
        unsafe private IMediaEventEx* mediaEvent;

        unsafe private IBasicVideo* basicVideo;

        unsafe private CPushSourceBitmap *pushSource;

        unsafe private IBaseFilter* sourceFilter;

        /// <summary>
        /// Keeps a marshalled callback delegate alive; a collected delegate would leave native code
        /// calling freed memory.
        /// </summary>
        GCHandle fpHandle;

        int mediaWidth;

        int mediaHeight;

        unsafe private AudioSourceFilter* audioSource;

        unsafe private IBaseFilter* audioSourceBaseFilter;

        /// <summary>
        /// Same role as fpHandle for the audio callback; it must stay allocated while the pipeline
        /// runs.
        /// </summary>
        GCHandle audioCallbackHandle;

        Bitmap videoBuffer;

        MediaBuffer audioBuffer;

        FillVideoBufferDelegate fillVideoBuffer;

        FillAudioBufferDelegate fillAudioBuffer;

        Action exportComplete;

        /// <summary>
        /// Presumably used to marshal completion back to the owning thread.
        /// </summary>
        private Dispatcher dispatcher;

        private InvisibleWindow invisibleWindow;

        internal void NotifyAbort()
        {
        }
   }
}
