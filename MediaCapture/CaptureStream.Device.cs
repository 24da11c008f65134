using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static DirectShow.Api;

namespace MediaCapture
{
    public unsafe partial class CaptureStream
    {
        /// <summary>
        /// Takes over the caller's reference to the device's moniker, and reads the device's names
        /// and the formats its capture pin offers.
        /// </summary>
        internal CaptureStream(IMoniker* moniker, int streamNum)
        {
            this.streamNum = streamNum;
            this.supportedFormats = new List<StreamFormat>();

            IPropertyBag* bag;
            Marshal.ThrowExceptionForHR(moniker->BindToStorage(null, null, IID_IPropertyBag, (void**)&bag));
            try
            {
                object value;
                Marshal.ThrowExceptionForHR(bag->Read("FriendlyName", out value));
                friendlyName = (string)value;
                if (bag->Read("DevicePath", out value) == S_OK)
                    path = (string)value;
            }
            finally
            {
                bag->Release();
            }

            IBaseFilter* filter;
            ICaptureGraphBuilder2* builder;
            Marshal.ThrowExceptionForHR(moniker->BindToObject(null, null, IID_IBaseFilter, (void**)&filter));
            try
            {
                Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_CaptureGraphBuilder2, null, CLSCTX_INPROC_SERVER, IID_ICaptureGraphBuilder2, (void**)&builder));
                supportsVideo = ReadFormats(builder, filter, MEDIATYPE_Video);
                supportsInterleaved = ReadFormats(builder, filter, MEDIATYPE_Interleaved);
                supportsAudio = ReadFormats(builder, filter, MEDIATYPE_Audio);
                builder->Release();
            }
            finally
            {
                filter->Release();
            }
            this.moniker = moniker;
        }

        /// <summary>
        /// Adds the video formats of the filter's capture pin for the media type; false when it has
        /// no such pin.
        /// </summary>
        bool ReadFormats(ICaptureGraphBuilder2* builder, IBaseFilter* filter, Guid mediaType)
        {
            IAMStreamConfig* config;
            if (builder->FindInterface(PIN_CATEGORY_CAPTURE, mediaType, filter, IID_IAMStreamConfig, (void**)&config) != S_OK)
                return false;

            int count, size;
            Marshal.ThrowExceptionForHR(config->GetNumberOfCapabilities(&count, &size));
            byte* caps = stackalloc byte[size];
            for (int i = 0; i < count; i++)
            {
                _AMMediaType* type;
                if (config->GetStreamCaps(i, &type, caps) != S_OK)
                    continue;
                if (type->formattype == FORMAT_VideoInfo && type->pbFormat != null)
                {
                    tagVIDEOINFOHEADER* header = (tagVIDEOINFOHEADER*)type->pbFormat;
                    supportedFormats.Add(new StreamFormat(header->bmiHeader.biWidth, Math.Abs(header->bmiHeader.biHeight), (int)header->bmiHeader.biCompression));
                }
                DeleteMediaType(type);
            }
            config->Release();
            return true;
        }

        /// <summary>
        /// Releases the moniker.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (moniker != null)
            {
                moniker->Release();
                moniker = null;
            }
        }
    }
}
