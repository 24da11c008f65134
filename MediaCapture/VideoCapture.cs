using System;
using System.Runtime.InteropServices;
using DirectShow;
using static DirectShow.Api;

namespace MediaCapture
{
    /// <summary>
    /// Runs a capture stream: the device, a sample grabber asking for 24-bit RGB and a null
    /// renderer. Every frame raises SampleCaptured on the graph's streaming thread; the buffer is
    /// valid only during the handler. The device's picture settings are read and set here.
    /// </summary>
    public unsafe class VideoCapture : MediaGraph
    {
        IBaseFilter* source;
        IBaseFilter* grabberFilter;
        ISampleGrabber* grabber;
        IBaseFilter* renderer;
        IAMVideoProcAmp* procAmp;
        _AMMediaType* mediaType;
        GrabberCallback callback;
        string name;

        public event Action<VideoBuffer> SampleCaptured;

        /// <summary>
        /// Builds and starts the graph; with no format the device keeps its current one.
        /// </summary>
        public VideoCapture(CaptureStream stream, StreamFormat? format)
        {
            IBaseFilter* filter;
            ISampleGrabber* sampleGrabber;
            IAMVideoProcAmp* amp;

            name = stream.FriendlyName;
            Marshal.ThrowExceptionForHR(stream.Moniker->BindToObject(null, null, IID_IBaseFilter, (void**)&filter));
            source = filter;
            Marshal.ThrowExceptionForHR(graph->AddFilter(source, name));
            if (format.HasValue)
                SetFormat(format.Value);

            Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_SampleGrabber, null, CLSCTX_INPROC_SERVER, IID_IBaseFilter, (void**)&filter));
            grabberFilter = filter;
            Marshal.ThrowExceptionForHR(grabberFilter->QueryInterface(IID_ISampleGrabber, (void**)&sampleGrabber));
            grabber = sampleGrabber;
            // Frames are asked for as 24-bit RGB, the layout VideoBuffer.CopyTo reads.
            _AMMediaType wanted = new _AMMediaType();
            wanted.majortype = MEDIATYPE_Video;
            wanted.subtype = MEDIASUBTYPE_RGB24;
            wanted.formattype = FORMAT_VideoInfo;
            Marshal.ThrowExceptionForHR(grabber->SetMediaType(&wanted));
            Marshal.ThrowExceptionForHR(graph->AddFilter(grabberFilter, "Sample Grabber"));

            Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_NullRenderer, null, CLSCTX_INPROC_SERVER, IID_IBaseFilter, (void**)&filter));
            renderer = filter;
            Marshal.ThrowExceptionForHR(graph->AddFilter(renderer, "Null Renderer"));

            Marshal.ThrowExceptionForHR(capture->RenderStream(PIN_CATEGORY_CAPTURE, MEDIATYPE_Video, source, grabberFilter, renderer));

            mediaType = (_AMMediaType*)CoTaskMemAlloc(sizeof(_AMMediaType));
            *mediaType = new _AMMediaType();
            Marshal.ThrowExceptionForHR(grabber->GetConnectedMediaType(mediaType));

            callback = new GrabberCallback(this);
            ISampleGrabberCB* callbackInterface = callback.Interface<ISampleGrabberCB>();
            grabber->SetBufferSamples(false);
            grabber->SetOneShot(false);
            Marshal.ThrowExceptionForHR(grabber->SetCallback(callbackInterface, 0));
            callbackInterface->Release();

            if (source->QueryInterface(IID_IAMVideoProcAmp, (void**)&amp) == S_OK)
                procAmp = amp;

            Marshal.ThrowExceptionForHR(mediaControl->Run());
        }

        /// <summary>
        /// Chooses the device's capability with the format's size and compression.
        /// </summary>
        void SetFormat(StreamFormat format)
        {
            IAMStreamConfig* config;
            Marshal.ThrowExceptionForHR(capture->FindInterface(PIN_CATEGORY_CAPTURE, MEDIATYPE_Video, source, IID_IAMStreamConfig, (void**)&config));
            try
            {
                int count, size;
                Marshal.ThrowExceptionForHR(config->GetNumberOfCapabilities(&count, &size));
                byte* caps = stackalloc byte[size];
                for (int i = 0; i < count; i++)
                {
                    _AMMediaType* type;
                    if (config->GetStreamCaps(i, &type, caps) != S_OK)
                        continue;

                    tagVIDEOINFOHEADER* header = (tagVIDEOINFOHEADER*)type->pbFormat;
                    bool match = type->formattype == FORMAT_VideoInfo && header != null
                        && header->bmiHeader.biWidth == format.Width
                        && Math.Abs(header->bmiHeader.biHeight) == format.Height
                        && (int)header->bmiHeader.biCompression == format.Compression;
                    int hr = match ? config->SetFormat(type) : S_OK;
                    DeleteMediaType(type);
                    if (match)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                        return;
                    }
                }
            }
            finally
            {
                config->Release();
            }
        }

        public PropertyRange GetPropertyRange(DeviceProperty property)
        {
            int minimum, maximum, steppingDelta, defaultValue, flags;
            if (procAmp == null || procAmp->GetRange((int)property, &minimum, &maximum, &steppingDelta, &defaultValue, &flags) != S_OK)
                return new PropertyRange();
            return new PropertyRange(minimum, maximum, steppingDelta, defaultValue, (flags & VideoProcAmp_Flags_Auto) != 0);
        }

        /// <summary>
        /// A property the device lacks reads as 0, not automatic.
        /// </summary>
        public PropertyState GetPropertyState(DeviceProperty property)
        {
            int value = 0, flags = 0;
            if (procAmp != null)
                procAmp->Get((int)property, &value, &flags);
            return new PropertyState(value, (flags & VideoProcAmp_Flags_Auto) != 0);
        }

        public void SetPropertyState(DeviceProperty property, PropertyState state)
        {
            if (procAmp != null)
                Marshal.ThrowExceptionForHR(procAmp->Set((int)property, state.Value, state.IsAuto ? VideoProcAmp_Flags_Auto : VideoProcAmp_Flags_Manual));
        }

        /// <summary>
        /// Shows the device's own property pages, when it has any, owned by the window.
        /// </summary>
        public void ShowPropertyPage(IntPtr owner)
        {
            ISpecifyPropertyPages* pages;
            if (source->QueryInterface(IID_ISpecifyPropertyPages, (void**)&pages) != S_OK)
                return;

            tagCAUUID pageIds;
            if (pages->GetPages(&pageIds) == S_OK)
            {
                IBaseFilter* filter = source;
                NativeMethods.OleCreatePropertyFrame(owner, 0, 0, name, 1, (void**)&filter, (int)pageIds.cElems, pageIds.pElems, 0, 0, IntPtr.Zero);
                CoTaskMemFree(pageIds.pElems);
            }
            pages->Release();
        }

        /// <summary>
        /// Stops the graph (in the base), then releases the filters and the media type.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
                return;

            if (procAmp != null)
            {
                procAmp->Release();
                procAmp = null;
            }
            if (grabber != null)
            {
                grabber->SetCallback(null, 0);
                grabber->Release();
                grabber = null;
            }
            if (grabberFilter != null)
            {
                grabberFilter->Release();
                grabberFilter = null;
            }
            if (renderer != null)
            {
                renderer->Release();
                renderer = null;
            }
            if (source != null)
            {
                source->Release();
                source = null;
            }
            if (mediaType != null)
            {
                DeleteMediaType(mediaType);
                mediaType = null;
            }
        }

        /// <summary>
        /// The grabber's callback: hands each sample on as a VideoBuffer.
        /// </summary>
        sealed class GrabberCallback : ComObject, ISampleGrabberCB.Impl
        {
            readonly VideoCapture owner;

            public GrabberCallback(VideoCapture owner)
            {
                this.owner = owner;
            }

            public int SampleCB(double SampleTime, IMediaSample* pSample)
            {
                Action<VideoBuffer> handler = owner.SampleCaptured;
                if (handler != null)
                    handler(new VideoBuffer(pSample, owner.mediaType));
                return S_OK;
            }
        }
    }
}
