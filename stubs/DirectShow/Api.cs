/*
 * Stand-in for DirectShow and the bits of COM it is reached through (not the real thing: no
 * DirectShow, camera or video decoder can be had here). It offers the calls the capture (009),
 * encoding (010) and video reading (011) parts make: CoCreateInstance for the filter graph, the
 * capture graph builder, the system device enumerator, the sample grabber and the null renderer;
 * one stand-in camera (StandInCamera.cs), one file source for uncompressed AVI files and the
 * WindowsMediaLib stand-in's files (FileSource.cs), a push source base class (CSource) and the
 * AVI multiplexer with its file writer (AviMux.cs). GUIDs are made from names and passed by
 * value, Guid.Empty standing for NULL.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace DirectShow
{
    public static unsafe class Api
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int E_PROP_ID_UNSUPPORTED = unchecked((int)0x80070490);
        public const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        public const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
        public const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);
        public const int VFW_E_WRONG_STATE = unchecked((int)0x80040227);
        public const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022F);
        public const int VFW_E_INVALIDMEDIATYPE = unchecked((int)0x80040200);

        public const uint CLSCTX_INPROC_SERVER = 1;
        public const int INFINITE = -1;

        public const int EC_COMPLETE = 1;
        public const int EC_USERABORT = 2;
        public const int EC_ERRORABORT = 3;

        public const int AM_SEEKING_NoPositioning = 0;
        public const int AM_SEEKING_AbsolutePositioning = 1;
        public const int AM_SEEKING_PositioningBitsMask = 3;

        public const int VideoProcAmp_Flags_Auto = 1;
        public const int VideoProcAmp_Flags_Manual = 2;

        public static readonly Guid CLSID_FilterGraph = Named("CLSID_FilterGraph");
        public static readonly Guid CLSID_CaptureGraphBuilder2 = Named("CLSID_CaptureGraphBuilder2");
        public static readonly Guid CLSID_SystemDeviceEnum = Named("CLSID_SystemDeviceEnum");
        public static readonly Guid CLSID_SampleGrabber = Named("CLSID_SampleGrabber");
        public static readonly Guid CLSID_NullRenderer = Named("CLSID_NullRenderer");
        public static readonly Guid CLSID_VideoInputDeviceCategory = Named("CLSID_VideoInputDeviceCategory");
        public static readonly Guid CLSID_AudioInputDeviceCategory = Named("CLSID_AudioInputDeviceCategory");
        public static readonly Guid PIN_CATEGORY_CAPTURE = Named("PIN_CATEGORY_CAPTURE");
        public static readonly Guid MEDIATYPE_Video = Named("MEDIATYPE_Video");
        public static readonly Guid MEDIATYPE_Audio = Named("MEDIATYPE_Audio");
        public static readonly Guid MEDIATYPE_Interleaved = Named("MEDIATYPE_Interleaved");
        public static readonly Guid MEDIASUBTYPE_RGB24 = Named("MEDIASUBTYPE_RGB24");
        public static readonly Guid MEDIASUBTYPE_PCM = Named("MEDIASUBTYPE_PCM");
        public static readonly Guid MEDIASUBTYPE_Avi = Named("MEDIASUBTYPE_Avi");
        public static readonly Guid FORMAT_VideoInfo = Named("FORMAT_VideoInfo");
        public static readonly Guid FORMAT_WaveFormatEx = Named("FORMAT_WaveFormatEx");

        public static readonly Guid IID_IGraphBuilder = IidOf(typeof(IGraphBuilder));
        public static readonly Guid IID_ICaptureGraphBuilder2 = IidOf(typeof(ICaptureGraphBuilder2));
        public static readonly Guid IID_IMediaControl = IidOf(typeof(IMediaControl));
        public static readonly Guid IID_IMediaEventEx = IidOf(typeof(IMediaEventEx));
        public static readonly Guid IID_IMediaSeeking = IidOf(typeof(IMediaSeeking));
        public static readonly Guid IID_IBaseFilter = IidOf(typeof(IBaseFilter));
        public static readonly Guid IID_ICreateDevEnum = IidOf(typeof(ICreateDevEnum));
        public static readonly Guid IID_IPropertyBag = IidOf(typeof(IPropertyBag));
        public static readonly Guid IID_IAMStreamConfig = IidOf(typeof(IAMStreamConfig));
        public static readonly Guid IID_IAMVideoProcAmp = IidOf(typeof(IAMVideoProcAmp));
        public static readonly Guid IID_ISampleGrabber = IidOf(typeof(ISampleGrabber));
        public static readonly Guid IID_ISpecifyPropertyPages = IidOf(typeof(ISpecifyPropertyPages));

        static Guid Named(string name)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("DirectShow stand-in " + name)));
        }

        /// <summary>
        /// The interface id of an interface struct.
        /// </summary>
        internal static Guid IidOf(Type interfaceStruct)
        {
            return Named("IID_" + interfaceStruct.Name);
        }

        /// <summary>
        /// Creates one of the stand-in's classes and returns the requested interface on it.
        /// </summary>
        public static int CoCreateInstance(Guid rclsid, void* pUnkOuter, uint dwClsContext, Guid riid, void** ppv)
        {
            *ppv = null;
            ComObject instance = null;
            if (rclsid == CLSID_FilterGraph)
                instance = new FilterGraph();
            else if (rclsid == CLSID_CaptureGraphBuilder2)
                instance = new CaptureGraphBuilder();
            else if (rclsid == CLSID_SystemDeviceEnum)
                instance = new SystemDeviceEnum();
            else if (rclsid == CLSID_SampleGrabber)
                instance = new SampleGrabber();
            else if (rclsid == CLSID_NullRenderer)
                instance = new NullRenderer();
            return instance == null ? REGDB_E_CLASSNOTREG : instance.QueryInterface(riid, ppv);
        }

        public static void* CoTaskMemAlloc(int size)
        {
            return (void*)Marshal.AllocCoTaskMem(size);
        }

        public static void CoTaskMemFree(void* pv)
        {
            Marshal.FreeCoTaskMem((IntPtr)pv);
        }

        /// <summary>
        /// Frees the format block of a media type, leaving the structure itself.
        /// </summary>
        public static void FreeMediaType(_AMMediaType* pmt)
        {
            if (pmt->pbFormat != null)
                CoTaskMemFree(pmt->pbFormat);
            pmt->pbFormat = null;
            pmt->cbFormat = 0;
        }

        /// <summary>
        /// Frees a media type that was handed out with CoTaskMemAlloc, format block and all.
        /// </summary>
        public static void DeleteMediaType(_AMMediaType* pmt)
        {
            if (pmt == null)
                return;
            FreeMediaType(pmt);
            CoTaskMemFree(pmt);
        }
    }
}
