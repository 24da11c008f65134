using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Threading;
using static DirectShow.Api;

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
        internal unsafe delegate bool FillAudioBufferThunkDelegate(IntPtr tag, IntPtr data, Int32* numBytes);

        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool QueryFrameDelegate(IntPtr tag, IntPtr data, Int32 numBytes);

        unsafe private IGraphBuilder* graphBuilder;

        unsafe private ICaptureGraphBuilder2* captureGraphBuilder;

        unsafe private IVideoWindow* videoWindow;

        unsafe private IMediaControl* mediaControl;
        
        unsafe private IMediaEventEx* mediaEvent;

        unsafe private IBasicVideo* basicVideo;

        private CPushSourceBitmap pushSource;

        unsafe private IBaseFilter* sourceFilter;

        /// <summary>
        /// Keeps a marshalled callback delegate alive; a collected delegate would leave native code
        /// calling freed memory.
        /// </summary>
        GCHandle fpHandle;

        int mediaWidth;

        int mediaHeight;

        private AudioSourceFilter audioSource;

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
        /// The owning thread, where the fill callbacks and the completion are run.
        /// </summary>
        private Dispatcher dispatcher;

        private InvisibleWindow invisibleWindow;

        /// <summary>
        /// Set by Cancel; the frames and audio blocks handed on so far; whether the frames have
        /// ended. All under a lock on this instance.
        /// </summary>
        bool cancelled;

        int framesFilled;

        int audioBlocksFilled;

        bool videoEnded;

        /// <summary>
        /// Builds the graph that encodes the video and runs it: the push source's frames and the
        /// audio source's 16-bit 44.1 kHz stereo blocks, one block a frame, into the file's writer.
        /// Both are asked for on the dispatcher's thread, frames until fillVideoBuffer returns
        /// false; when the file is written, exportComplete is raised on that thread. Only the
        /// uncompressed AVI type is built.
        /// </summary>
        public unsafe VideoEncoder(string outputFile, int width, int height, int fps, VideoType videoType, Dispatcher dispatcher,
            FillVideoBufferDelegate fillVideoBuffer, FillAudioBufferDelegate fillAudioBuffer, Action exportComplete)
        {
            if (videoType != VideoType.UncompressedAvi)
                throw new NotSupportedException("Only uncompressed AVI is built: " + videoType);
            this.mediaWidth = width;
            this.mediaHeight = height;
            this.dispatcher = dispatcher;
            this.fillVideoBuffer = fillVideoBuffer;
            this.fillAudioBuffer = fillAudioBuffer;
            this.exportComplete = exportComplete;
            videoBuffer = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            audioBuffer = new MediaBuffer();
            audioBuffer.numBytes = 44100 / fps * 4;
            audioBuffer.data = new byte[audioBuffer.numBytes];

            IGraphBuilder* graph;
            ICaptureGraphBuilder2* capture;
            IMediaControl* control;
            IMediaEventEx* events;
            IBaseFilter* filter;
            IBaseFilter* mux;
            Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_FilterGraph, null, CLSCTX_INPROC_SERVER, IID_IGraphBuilder, (void**)&graph));
            graphBuilder = graph;
            Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_CaptureGraphBuilder2, null, CLSCTX_INPROC_SERVER, IID_ICaptureGraphBuilder2, (void**)&capture));
            captureGraphBuilder = capture;
            Marshal.ThrowExceptionForHR(captureGraphBuilder->SetFiltergraph(graphBuilder));
            Marshal.ThrowExceptionForHR(graphBuilder->QueryInterface(IID_IMediaControl, (void**)&control));
            mediaControl = control;
            Marshal.ThrowExceptionForHR(graphBuilder->QueryInterface(IID_IMediaEventEx, (void**)&events));
            mediaEvent = events;

            // Bottom-up 24-bit frames, as BI_RGB rows are stored.
            tagVIDEOINFOHEADER videoInfo = new tagVIDEOINFOHEADER();
            videoInfo.AvgTimePerFrame = 10000000L / fps;
            videoInfo.bmiHeader.biSize = (uint)sizeof(tagBITMAPINFOHEADER);
            videoInfo.bmiHeader.biWidth = width;
            videoInfo.bmiHeader.biHeight = height;
            videoInfo.bmiHeader.biPlanes = 1;
            videoInfo.bmiHeader.biBitCount = 24;
            videoInfo.bmiHeader.biSizeImage = (uint)(((width * 3 + 3) & ~3) * height);
            _AMMediaType videoMediaType = new _AMMediaType { majortype = MEDIATYPE_Video, subtype = MEDIASUBTYPE_RGB24, formattype = FORMAT_VideoInfo,
                lSampleSize = videoInfo.bmiHeader.biSizeImage, cbFormat = (uint)sizeof(tagVIDEOINFOHEADER), pbFormat = (byte*)&videoInfo };
            pushSource = new CPushSourceBitmap(&videoMediaType, QueryFrame);
            Marshal.ThrowExceptionForHR(pushSource.QueryInterface(IID_IBaseFilter, (void**)&filter));
            sourceFilter = filter;
            Marshal.ThrowExceptionForHR(graphBuilder->AddFilter(sourceFilter, "Frames"));

            tWAVEFORMATEX wave = new tWAVEFORMATEX { wFormatTag = 1, nChannels = 2, nSamplesPerSec = 44100, nAvgBytesPerSec = 44100 * 4, nBlockAlign = 4, wBitsPerSample = 16 };
            _AMMediaType audioMediaType = new _AMMediaType { majortype = MEDIATYPE_Audio, subtype = MEDIASUBTYPE_PCM, formattype = FORMAT_WaveFormatEx,
                lSampleSize = (uint)audioBuffer.numBytes, cbFormat = (uint)sizeof(tWAVEFORMATEX), pbFormat = (byte*)&wave };
            audioSource = new AudioSourceFilter(&audioMediaType, FillAudioBufferThunk);
            Marshal.ThrowExceptionForHR(audioSource.QueryInterface(IID_IBaseFilter, (void**)&filter));
            audioSourceBaseFilter = filter;
            Marshal.ThrowExceptionForHR(graphBuilder->AddFilter(audioSourceBaseFilter, "Audio"));

            Marshal.ThrowExceptionForHR(captureGraphBuilder->SetOutputFileName(MEDIASUBTYPE_Avi, outputFile, &mux, null));
            Marshal.ThrowExceptionForHR(captureGraphBuilder->RenderStream(Guid.Empty, MEDIATYPE_Video, sourceFilter, null, mux));
            Marshal.ThrowExceptionForHR(captureGraphBuilder->RenderStream(Guid.Empty, MEDIATYPE_Audio, audioSourceBaseFilter, null, mux));
            mux->Release();

            Marshal.ThrowExceptionForHR(mediaControl->Run());
            new Thread(WaitForCompletion) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ends the export after the frame in progress; the file is still finished and
        /// exportComplete raised.
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                cancelled = true;
            }
        }

        /// <summary>
        /// The push source's request for the next frame, on its streaming thread: the frame
        /// fillVideoBuffer draws, copied into the sample as a bottom-up DIB, or false at the end.
        /// </summary>
        unsafe bool QueryFrame(IntPtr tag, IntPtr data, Int32 numBytes)
        {
            bool filled;
            lock (this)
            {
                filled = !cancelled;
            }
            if (filled)
            {
                InvokeOnDispatcher(() => filled = fillVideoBuffer(videoBuffer));
            }
            lock (this)
            {
                if (filled)
                    framesFilled++;
                else
                    videoEnded = true;
                Monitor.PulseAll(this);
            }
            if (!filled)
                return false;
            var bits = videoBuffer.LockBits(new System.Drawing.Rectangle(0, 0, mediaWidth, mediaHeight), ImageLockMode.ReadOnly, videoBuffer.PixelFormat);
            for (int y = 0; y < mediaHeight; y++)
                Buffer.MemoryCopy((byte*)bits.Scan0 + y * bits.Stride, (byte*)data + (mediaHeight - 1 - y) * bits.Stride, bits.Stride, bits.Stride);
            videoBuffer.UnlockBits(bits);
            return true;
        }

        /// <summary>
        /// The audio source's request for the next block, on its streaming thread: it waits for
        /// the block's frame, so the audio ends with the frames.
        /// </summary>
        unsafe bool FillAudioBufferThunk(IntPtr tag, IntPtr data, Int32* numBytes)
        {
            lock (this)
            {
                while (audioBlocksFilled == framesFilled && !videoEnded)
                    Monitor.Wait(this);
                if (audioBlocksFilled == framesFilled)
                    return false;
                audioBlocksFilled++;
            }
            InvokeOnDispatcher(() => fillAudioBuffer(audioBuffer));
            Marshal.Copy(audioBuffer.data, 0, data, audioBuffer.numBytes);
            *numBytes = audioBuffer.numBytes;
            return true;
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it to end (with BeginInvoke,
        /// which Mono's dispatcher also runs from another thread).
        /// </summary>
        void InvokeOnDispatcher(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.Wait();
            }
        }

        unsafe void WaitForCompletion()
        {
            int code;
            mediaEvent->WaitForCompletion(INFINITE, &code);
            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)Finish);
        }

        /// <summary>
        /// Stops and releases the graph, then reports the end of the export.
        /// </summary>
        unsafe void Finish()
        {
            mediaControl->Stop();
            mediaControl->Release();
            mediaEvent->Release();
            sourceFilter->Release();
            audioSourceBaseFilter->Release();
            captureGraphBuilder->Release();
            graphBuilder->Release();
            videoBuffer.Dispose();
            exportComplete();
        }

        internal void NotifyAbort()
        {
        }
   }
}
