/*
 * Part of the DirectShow stand-in: the interfaces and structures the project calls, declared in
 * the global namespace as the native headers have them, with only the members it calls. An
 * interface struct is what an interface pointer points at (see ComObject.cs); its methods call
 * the object behind it through the nested Impl interface that the object implements.
 */
using System;
using DirectShow;

public enum _PinDirection
{
    PINDIR_INPUT = 0,
    PINDIR_OUTPUT = 1,
}

public struct tagRECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

public struct tagBITMAPINFOHEADER
{
    public uint biSize;
    public int biWidth;
    public int biHeight;
    public ushort biPlanes;
    public ushort biBitCount;
    public uint biCompression;
    public uint biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public uint biClrUsed;
    public uint biClrImportant;
}

public struct tWAVEFORMATEX
{
    public ushort wFormatTag;
    public ushort nChannels;
    public uint nSamplesPerSec;
    public uint nAvgBytesPerSec;
    public ushort nBlockAlign;
    public ushort wBitsPerSample;
    public ushort cbSize;
}

public struct tagVIDEOINFOHEADER
{
    public tagRECT rcSource;
    public tagRECT rcTarget;
    public uint dwBitRate;
    public uint dwBitErrorRate;
    public long AvgTimePerFrame;
    public tagBITMAPINFOHEADER bmiHeader;
}

public unsafe struct _AMMediaType
{
    public Guid majortype;
    public Guid subtype;
    public int bFixedSizeSamples;
    public int bTemporalCompression;
    public uint lSampleSize;
    public Guid formattype;
    public void* pUnk;
    public uint cbFormat;
    public byte* pbFormat;
}

public unsafe struct tagCAUUID
{
    public uint cElems;
    public Guid* pElems;
}

public unsafe struct IGraphBuilder
{
    IntPtr self;
    public interface Impl
    {
        int AddFilter(IBaseFilter* pFilter, string pName);
        int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, IBaseFilter** ppFilter);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public int QueryInterface(Guid riid, void** ppv) { return ComObject.Of(self).QueryInterface(riid, ppv); }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int AddFilter(IBaseFilter* pFilter, string pName) { return This.AddFilter(pFilter, pName); }
    public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, IBaseFilter** ppFilter) { return This.AddSourceFilter(lpcwstrFileName, lpcwstrFilterName, ppFilter); }
}

public unsafe struct ICaptureGraphBuilder2
{
    IntPtr self;
    public interface Impl
    {
        int SetFiltergraph(IGraphBuilder* pfg);
        int FindInterface(Guid pCategory, Guid pType, IBaseFilter* pf, Guid riid, void** ppint);
        int RenderStream(Guid pCategory, Guid pType, IBaseFilter* pSource, IBaseFilter* pfCompressor, IBaseFilter* pfRenderer);
        int SetOutputFileName(Guid pType, string lpstrFile, IBaseFilter** ppf, void** ppSink);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int SetFiltergraph(IGraphBuilder* pfg) { return This.SetFiltergraph(pfg); }
    public int FindInterface(Guid pCategory, Guid pType, IBaseFilter* pf, Guid riid, void** ppint) { return This.FindInterface(pCategory, pType, pf, riid, ppint); }
    public int RenderStream(Guid pCategory, Guid pType, IBaseFilter* pSource, IBaseFilter* pfCompressor, IBaseFilter* pfRenderer) { return This.RenderStream(pCategory, pType, pSource, pfCompressor, pfRenderer); }
    public int SetOutputFileName(Guid pType, string lpstrFile, IBaseFilter** ppf, void** ppSink) { return This.SetOutputFileName(pType, lpstrFile, ppf, ppSink); }
}

public unsafe struct IMediaControl
{
    IntPtr self;
    public interface Impl
    {
        int Run();
        int Stop();
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int Run() { return This.Run(); }
    public int Stop() { return This.Stop(); }
}

public unsafe struct IMediaEventEx
{
    IntPtr self;
    public interface Impl
    {
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
        int GetEvent(int* lEventCode, IntPtr* lParam1, IntPtr* lParam2, int msTimeout);
        int FreeEventParams(int lEventCode, IntPtr lParam1, IntPtr lParam2);
        int WaitForCompletion(int msTimeout, int* pEvCode);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData) { return This.SetNotifyWindow(hwnd, lMsg, lInstanceData); }
    public int GetEvent(int* lEventCode, IntPtr* lParam1, IntPtr* lParam2, int msTimeout) { return This.GetEvent(lEventCode, lParam1, lParam2, msTimeout); }
    public int FreeEventParams(int lEventCode, IntPtr lParam1, IntPtr lParam2) { return This.FreeEventParams(lEventCode, lParam1, lParam2); }
    public int WaitForCompletion(int msTimeout, int* pEvCode) { return This.WaitForCompletion(msTimeout, pEvCode); }
}

public unsafe struct IMediaSeeking
{
    IntPtr self;
    public interface Impl
    {
        int GetDuration(long* pDuration);
        int SetPositions(long* pCurrent, int dwCurrentFlags, long* pStop, int dwStopFlags);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int GetDuration(long* pDuration) { return This.GetDuration(pDuration); }
    public int SetPositions(long* pCurrent, int dwCurrentFlags, long* pStop, int dwStopFlags) { return This.SetPositions(pCurrent, dwCurrentFlags, pStop, dwStopFlags); }
}

public unsafe struct IBaseFilter
{
    IntPtr self;
    public interface Impl
    {
        int EnumPins(IEnumPins** ppEnum);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public int QueryInterface(Guid riid, void** ppv) { return ComObject.Of(self).QueryInterface(riid, ppv); }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int EnumPins(IEnumPins** ppEnum) { return This.EnumPins(ppEnum); }
}

public unsafe struct IEnumPins
{
    IntPtr self;
    public interface Impl
    {
        int Next(uint cPins, IPin** ppPins, uint* pcFetched);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int Next(uint cPins, IPin** ppPins, uint* pcFetched) { return This.Next(cPins, ppPins, pcFetched); }
}

public unsafe struct IPin
{
    IntPtr self;
    public interface Impl
    {
        int QueryDirection(_PinDirection* pPinDir);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int QueryDirection(_PinDirection* pPinDir) { return This.QueryDirection(pPinDir); }
}

public unsafe struct ICreateDevEnum
{
    IntPtr self;
    public interface Impl
    {
        int CreateClassEnumerator(Guid clsidDeviceClass, IEnumMoniker** ppEnumMoniker, int dwFlags);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int CreateClassEnumerator(Guid clsidDeviceClass, IEnumMoniker** ppEnumMoniker, int dwFlags) { return This.CreateClassEnumerator(clsidDeviceClass, ppEnumMoniker, dwFlags); }
}

public unsafe struct IEnumMoniker
{
    IntPtr self;
    public interface Impl
    {
        int Next(uint celt, IMoniker** rgelt, uint* pceltFetched);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int Next(uint celt, IMoniker** rgelt, uint* pceltFetched) { return This.Next(celt, rgelt, pceltFetched); }
}

public unsafe struct IMoniker
{
    IntPtr self;
    public interface Impl
    {
        int BindToObject(void* pbc, IMoniker* pmkToLeft, Guid riidResult, void** ppvResult);
        int BindToStorage(void* pbc, IMoniker* pmkToLeft, Guid riid, void** ppvObj);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int BindToObject(void* pbc, IMoniker* pmkToLeft, Guid riidResult, void** ppvResult) { return This.BindToObject(pbc, pmkToLeft, riidResult, ppvResult); }
    public int BindToStorage(void* pbc, IMoniker* pmkToLeft, Guid riid, void** ppvObj) { return This.BindToStorage(pbc, pmkToLeft, riid, ppvObj); }
}

public unsafe struct IPropertyBag
{
    IntPtr self;
    public interface Impl
    {
        int Read(string pszPropName, out object pVar);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int Read(string pszPropName, out object pVar) { return This.Read(pszPropName, out pVar); }
}

public unsafe struct IAMStreamConfig
{
    IntPtr self;
    public interface Impl
    {
        int GetNumberOfCapabilities(int* piCount, int* piSize);
        int GetStreamCaps(int iIndex, _AMMediaType** ppmt, byte* pSCC);
        int SetFormat(_AMMediaType* pmt);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int GetNumberOfCapabilities(int* piCount, int* piSize) { return This.GetNumberOfCapabilities(piCount, piSize); }
    public int GetStreamCaps(int iIndex, _AMMediaType** ppmt, byte* pSCC) { return This.GetStreamCaps(iIndex, ppmt, pSCC); }
    public int SetFormat(_AMMediaType* pmt) { return This.SetFormat(pmt); }
}

public unsafe struct IAMVideoProcAmp
{
    IntPtr self;
    public interface Impl
    {
        int GetRange(int Property, int* pMin, int* pMax, int* pSteppingDelta, int* pDefault, int* pCapsFlags);
        int Set(int Property, int lValue, int Flags);
        int Get(int Property, int* lValue, int* Flags);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int GetRange(int Property, int* pMin, int* pMax, int* pSteppingDelta, int* pDefault, int* pCapsFlags) { return This.GetRange(Property, pMin, pMax, pSteppingDelta, pDefault, pCapsFlags); }
    public int Set(int Property, int lValue, int Flags) { return This.Set(Property, lValue, Flags); }
    public int Get(int Property, int* lValue, int* Flags) { return This.Get(Property, lValue, Flags); }
}

public unsafe struct ISpecifyPropertyPages
{
    IntPtr self;
    public interface Impl
    {
        int GetPages(tagCAUUID* pPages);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int GetPages(tagCAUUID* pPages) { return This.GetPages(pPages); }
}

public unsafe struct ISampleGrabber
{
    IntPtr self;
    public interface Impl
    {
        int SetOneShot(bool OneShot);
        int SetMediaType(_AMMediaType* pType);
        int GetConnectedMediaType(_AMMediaType* pType);
        int SetBufferSamples(bool BufferThem);
        int GetCurrentBuffer(int* pBufferSize, byte* pBuffer);
        int SetCallback(ISampleGrabberCB* pCallback, int WhichMethodToCallback);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int SetOneShot(bool OneShot) { return This.SetOneShot(OneShot); }
    public int SetMediaType(_AMMediaType* pType) { return This.SetMediaType(pType); }
    public int GetConnectedMediaType(_AMMediaType* pType) { return This.GetConnectedMediaType(pType); }
    public int SetBufferSamples(bool BufferThem) { return This.SetBufferSamples(BufferThem); }
    public int GetCurrentBuffer(int* pBufferSize, byte* pBuffer) { return This.GetCurrentBuffer(pBufferSize, pBuffer); }
    public int SetCallback(ISampleGrabberCB* pCallback, int WhichMethodToCallback) { return This.SetCallback(pCallback, WhichMethodToCallback); }
}

/// <summary>
/// Implemented by the caller of the sample grabber; SampleCB runs on the streaming thread.
/// </summary>
public unsafe struct ISampleGrabberCB
{
    IntPtr self;
    public interface Impl
    {
        int SampleCB(double SampleTime, IMediaSample* pSample);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint AddRef() { return ComObject.Of(self).AddRef(); }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int SampleCB(double SampleTime, IMediaSample* pSample) { return This.SampleCB(SampleTime, pSample); }
}

public unsafe struct IMediaSample
{
    IntPtr self;
    public interface Impl
    {
        int GetPointer(byte** ppBuffer);
        int GetActualDataLength();
        int GetSize();
        int SetActualDataLength(int lLen);
    }
    Impl This { get { return (Impl)ComObject.Of(self); } }
    public uint Release() { return ComObject.Of(self).Release(); }
    public int GetPointer(byte** ppBuffer) { return This.GetPointer(ppBuffer); }
    public int GetActualDataLength() { return This.GetActualDataLength(); }
    public int GetSize() { return This.GetSize(); }
    public int SetActualDataLength(int lLen) { return This.SetActualDataLength(lLen); }
}

/// <summary>
/// Held by the encoder (010) only; no member is called.
/// </summary>
public struct IVideoWindow
{
    IntPtr self;
}

/// <summary>
/// Held by the encoder (010) only; no member is called.
/// </summary>
public struct IBasicVideo
{
    IntPtr self;
}
