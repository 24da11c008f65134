/*
 * Part of the DirectShow stand-in: filters, pins, samples, the two helper filters (sample
 * grabber, null renderer) and the base classes' push source (CSource). A stream is 24-bit RGB
 * video (DIB rows) or PCM audio; a pin hands samples straight to the filter it is connected to,
 * on the source's streaming thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using static DirectShow.Api;

namespace DirectShow
{
    /// <summary>
    /// The format of a stream, made from and into a media type.
    /// </summary>
    internal abstract class MediaFormat
    {
        public abstract unsafe void ToMediaType(_AMMediaType* mt);

        /// <summary>
        /// The format a media type describes, or null when the stand-in has none for it.
        /// </summary>
        public static unsafe MediaFormat FromMediaType(_AMMediaType* mt)
        {
            return mt->formattype == FORMAT_WaveFormatEx ? (MediaFormat)AudioFormat.FromMediaType(mt) : VideoFormat.FromMediaType(mt);
        }
    }

    /// <summary>
    /// A 24-bit RGB video format; a positive height marks bottom-up rows.
    /// </summary>
    internal sealed class VideoFormat : MediaFormat
    {
        public readonly int Width, Height;
        public readonly long AvgTimePerFrame;

        public VideoFormat(int width, int height, long avgTimePerFrame)
        {
            Width = width;
            Height = height;
            AvgTimePerFrame = avgTimePerFrame;
        }

        public int Stride { get { return (Width * 3 + 3) & ~3; } }

        public int ImageSize { get { return Stride * Math.Abs(Height); } }

        public override unsafe void ToMediaType(_AMMediaType* mt)
        {
            *mt = new _AMMediaType();
            mt->majortype = MEDIATYPE_Video;
            mt->subtype = MEDIASUBTYPE_RGB24;
            mt->formattype = FORMAT_VideoInfo;
            mt->bFixedSizeSamples = 1;
            mt->lSampleSize = (uint)ImageSize;
            mt->cbFormat = (uint)sizeof(tagVIDEOINFOHEADER);
            var header = (tagVIDEOINFOHEADER*)CoTaskMemAlloc(sizeof(tagVIDEOINFOHEADER));
            *header = new tagVIDEOINFOHEADER();
            header->AvgTimePerFrame = AvgTimePerFrame;
            header->bmiHeader.biSize = (uint)sizeof(tagBITMAPINFOHEADER);
            header->bmiHeader.biWidth = Width;
            header->bmiHeader.biHeight = Height;
            header->bmiHeader.biPlanes = 1;
            header->bmiHeader.biBitCount = 24;
            header->bmiHeader.biSizeImage = (uint)ImageSize;
            mt->pbFormat = (byte*)header;
        }

        /// <summary>
        /// The format a media type describes, or null when it is no 24-bit RGB video.
        /// </summary>
        public static new unsafe VideoFormat FromMediaType(_AMMediaType* mt)
        {
            if (mt->formattype != FORMAT_VideoInfo || mt->pbFormat == null)
                return null;
            var header = (tagVIDEOINFOHEADER*)mt->pbFormat;
            if (header->bmiHeader.biBitCount != 24 || header->bmiHeader.biCompression != 0)
                return null;
            return new VideoFormat(header->bmiHeader.biWidth, header->bmiHeader.biHeight, header->AvgTimePerFrame);
        }
    }

    /// <summary>
    /// An uncompressed PCM audio format.
    /// </summary>
    internal sealed class AudioFormat : MediaFormat
    {
        public readonly tWAVEFORMATEX Wave;

        public AudioFormat(tWAVEFORMATEX wave)
        {
            Wave = wave;
        }

        public override unsafe void ToMediaType(_AMMediaType* mt)
        {
            *mt = new _AMMediaType();
            mt->majortype = MEDIATYPE_Audio;
            mt->subtype = MEDIASUBTYPE_PCM;
            mt->formattype = FORMAT_WaveFormatEx;
            mt->bFixedSizeSamples = 1;
            mt->lSampleSize = Wave.nBlockAlign;
            mt->cbFormat = (uint)sizeof(tWAVEFORMATEX);
            mt->pbFormat = (byte*)CoTaskMemAlloc(sizeof(tWAVEFORMATEX));
            *(tWAVEFORMATEX*)mt->pbFormat = Wave;
        }

        public static new unsafe AudioFormat FromMediaType(_AMMediaType* mt)
        {
            if (mt->pbFormat == null || ((tWAVEFORMATEX*)mt->pbFormat)->wFormatTag != 1)
                return null;
            return new AudioFormat(*(tWAVEFORMATEX*)mt->pbFormat);
        }
    }

    internal sealed unsafe class MediaSample : ComObject, IMediaSample.Impl
    {
        public readonly byte* Buffer;
        public readonly int Size;
        public int Length;
        public long Start;

        public MediaSample(int size)
        {
            Buffer = (byte*)Marshal.AllocHGlobal(size);
            Size = size;
        }

        ~MediaSample()
        {
            Marshal.FreeHGlobal((IntPtr)Buffer);
        }

        public int GetPointer(byte** ppBuffer)
        {
            *ppBuffer = Buffer;
            return S_OK;
        }

        public int GetActualDataLength()
        {
            return Length;
        }

        public int GetSize()
        {
            return Size;
        }

        public int SetActualDataLength(int lLen)
        {
            if (lLen < 0 || lLen > Size)
                return E_INVALIDARG;
            Length = lLen;
            return S_OK;
        }
    }

    internal class Pin : ComObject, IPin.Impl
    {
        public readonly Filter Owner;
        public readonly _PinDirection Direction;
        public readonly Guid Category, MajorType;
        public Pin Connected;
        public MediaFormat Format;

        public Pin(Filter owner, _PinDirection direction, Guid category, Guid majorType)
        {
            Owner = owner;
            Direction = direction;
            Category = category;
            MajorType = majorType;
            owner.Pins.Add(this);
        }

        public unsafe int QueryDirection(_PinDirection* pPinDir)
        {
            *pPinDir = Direction;
            return S_OK;
        }

        public int Deliver(MediaSample sample)
        {
            var peer = Connected;
            return peer == null ? S_OK : peer.Owner.Receive(peer, sample);
        }

        public void DeliverEndOfStream()
        {
            var peer = Connected;
            if (peer != null)
                peer.Owner.EndOfStream(peer);
        }
    }

    internal abstract class Filter : ComObject, IBaseFilter.Impl
    {
        public readonly List<Pin> Pins = new List<Pin>();
        public FilterGraph Graph;

        public unsafe int EnumPins(IEnumPins** ppEnum)
        {
            *ppEnum = new Enumerator(Pins.ToArray()).Interface<IEnumPins>();
            return S_OK;
        }

        public virtual void Run() { }

        public virtual void Stop() { }

        /// <summary>
        /// Whether an input pin takes the format.
        /// </summary>
        public virtual bool Accepts(Pin input, MediaFormat format) { return true; }

        /// <summary>
        /// The format an output pin offers.
        /// </summary>
        public virtual MediaFormat OutputFormat(Pin output) { return null; }

        /// <summary>
        /// A sample arriving at an input pin; anything but S_OK stops the source.
        /// </summary>
        public virtual int Receive(Pin input, MediaSample sample) { return S_OK; }

        public virtual void EndOfStream(Pin input) { }
    }

    /// <summary>
    /// Hands out pins or monikers one by one.
    /// </summary>
    internal sealed unsafe class Enumerator : ComObject, IEnumPins.Impl, IEnumMoniker.Impl
    {
        readonly ComObject[] items;
        int next;

        public Enumerator(ComObject[] items)
        {
            this.items = items;
        }

        int Next<T>(uint count, T** result, uint* fetched) where T : unmanaged
        {
            uint n = 0;
            for (; n < count && next < items.Length; n++)
                result[n] = items[next++].Interface<T>();
            if (fetched != null)
                *fetched = n;
            return n == count ? S_OK : S_FALSE;
        }

        public int Next(uint cPins, IPin** ppPins, uint* pcFetched) { return Next<IPin>(cPins, ppPins, pcFetched); }

        public int Next(uint celt, IMoniker** rgelt, uint* pceltFetched) { return Next<IMoniker>(celt, rgelt, pceltFetched); }
    }

    /// <summary>
    /// A filter with one output pin that pushes samples from its own thread while the graph runs.
    /// </summary>
    internal abstract class SourceFilter : Filter
    {
        readonly ManualResetEvent stopping = new ManualResetEvent(false);
        Thread thread;

        protected Pin Output { get { return Pins[0]; } }

        public override MediaFormat OutputFormat(Pin output) { return Format; }

        protected abstract MediaFormat Format { get; }

        /// <summary>
        /// The next sample, or null at the end of the stream or when stopping is set.
        /// </summary>
        protected abstract MediaSample NextSample(WaitHandle stopping);

        public override void Run()
        {
            if (thread != null)
                return;
            stopping.Reset();
            thread = new Thread(Stream) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        public override void Stop()
        {
            stopping.Set();
            var running = thread;
            thread = null;
            if (running != null && running != Thread.CurrentThread)
                running.Join();
        }

        void Stream()
        {
            while (true)
            {
                MediaSample sample = NextSample(stopping);
                if (sample == null || Output.Deliver(sample) != S_OK)
                {
                    if (!stopping.WaitOne(0))
                        Output.DeliverEndOfStream();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The base classes' push source (a CSource with one CSourceStream): a filter with one output
    /// pin of the media type it is made with, whose streaming thread asks FillBuffer for each
    /// sample (of the media type's sample size) while the graph runs; anything but S_OK ends the
    /// stream. The graph reaches it through QueryInterface, as a filter.
    /// </summary>
    public abstract unsafe class CSource
    {
        readonly SourceStream stream;

        protected CSource(_AMMediaType* mediaType)
        {
            stream = new SourceStream(this, MediaFormat.FromMediaType(mediaType), (int)mediaType->lSampleSize);
        }

        public int QueryInterface(Guid riid, void** ppv)
        {
            return stream.QueryInterface(riid, ppv);
        }

        protected abstract int FillBuffer(IMediaSample* pSample);

        sealed class SourceStream : SourceFilter
        {
            readonly CSource owner;
            readonly MediaFormat format;
            readonly MediaSample sample;

            public SourceStream(CSource owner, MediaFormat format, int sampleSize)
            {
                this.owner = owner;
                this.format = format;
                sample = new MediaSample(sampleSize);
                new Pin(this, _PinDirection.PINDIR_OUTPUT, Guid.Empty, format is AudioFormat ? MEDIATYPE_Audio : MEDIATYPE_Video);
            }

            protected override MediaFormat Format { get { return format; } }

            protected override MediaSample NextSample(WaitHandle stopping)
            {
                if (stopping.WaitOne(0))
                    return null;
                IMediaSample* pointer = sample.Interface<IMediaSample>();
                int hr = owner.FillBuffer(pointer);
                pointer->Release();
                return hr == S_OK ? sample : null;
            }
        }
    }

    /// <summary>
    /// Passes samples through, showing each to a callback and keeping a copy of the last one on
    /// request; in one-shot mode it ends the stream after the first sample.
    /// </summary>
    internal sealed unsafe class SampleGrabber : Filter, ISampleGrabber.Impl
    {
        readonly Pin input, output;
        readonly object bufferLock = new object();
        Guid majorType, subtype;
        bool oneShot, bufferSamples, ended;
        byte[] buffer;
        ISampleGrabberCB* callback;

        public SampleGrabber()
        {
            input = new Pin(this, _PinDirection.PINDIR_INPUT, Guid.Empty, Guid.Empty);
            output = new Pin(this, _PinDirection.PINDIR_OUTPUT, Guid.Empty, Guid.Empty);
        }

        public int SetOneShot(bool OneShot) { oneShot = OneShot; return S_OK; }

        public int SetBufferSamples(bool BufferThem) { bufferSamples = BufferThem; return S_OK; }

        public int SetMediaType(_AMMediaType* pType)
        {
            majorType = pType->majortype;
            subtype = pType->subtype;
            return S_OK;
        }

        public int GetConnectedMediaType(_AMMediaType* pType)
        {
            if (input.Format == null)
                return VFW_E_NOT_CONNECTED;
            input.Format.ToMediaType(pType);
            return S_OK;
        }

        public int GetCurrentBuffer(int* pBufferSize, byte* pBuffer)
        {
            lock (bufferLock)
            {
                if (buffer == null)
                    return VFW_E_WRONG_STATE;
                if (pBuffer == null)
                {
                    *pBufferSize = buffer.Length;
                    return S_OK;
                }
                int n = Math.Min(*pBufferSize, buffer.Length);
                Marshal.Copy(buffer, 0, (IntPtr)pBuffer, n);
                *pBufferSize = n;
                return S_OK;
            }
        }

        public int SetCallback(ISampleGrabberCB* pCallback, int WhichMethodToCallback)
        {
            if (pCallback != null)
                pCallback->AddRef();
            if (callback != null)
                callback->Release();
            callback = pCallback;
            return S_OK;
        }

        public override bool Accepts(Pin pin, MediaFormat format)
        {
            return (majorType == Guid.Empty || majorType == MEDIATYPE_Video)
                && (subtype == Guid.Empty || subtype == MEDIASUBTYPE_RGB24);
        }

        public override MediaFormat OutputFormat(Pin pin) { return input.Format; }

        public override void Run() { ended = false; }

        public override int Receive(Pin pin, MediaSample sample)
        {
            if (ended)
                return S_FALSE;
            if (callback != null)
            {
                IMediaSample* pointer = sample.Interface<IMediaSample>();
                callback->SampleCB(sample.Start / 1e7, pointer);
                pointer->Release();
            }
            if (bufferSamples)
            {
                lock (bufferLock)
                {
                    buffer = new byte[sample.Length];
                    Marshal.Copy((IntPtr)sample.Buffer, buffer, 0, sample.Length);
                }
            }
            int hr = output.Deliver(sample);
            if (!oneShot)
                return hr;
            EndOfStream(pin);
            return S_FALSE;
        }

        public override void EndOfStream(Pin pin)
        {
            if (ended)
                return;
            ended = true;
            output.DeliverEndOfStream();
        }
    }

    /// <summary>
    /// Drops every sample; the end of its stream completes the graph.
    /// </summary>
    internal sealed class NullRenderer : Filter
    {
        public NullRenderer()
        {
            new Pin(this, _PinDirection.PINDIR_INPUT, Guid.Empty, Guid.Empty);
        }

        public override void EndOfStream(Pin input)
        {
            if (Graph != null)
                Graph.Notify(EC_COMPLETE);
        }
    }
}
