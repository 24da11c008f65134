/*
 * Part of the WindowsMediaLib stand-in (see Writer.cs): the COM interfaces the project calls,
 * with only the members it calls. The interface IDs are the stand-in's own.
 */
using System;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    [ComImport, Guid("93fa190c-52aa-4b41-bcb0-66f2ad617e6a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMProfileManager
    {
        void CreateEmptyProfile(WMVersion dwVersion, out IWMProfile ppProfile);
    }

    [ComImport, Guid("a6d49b8d-f483-42fe-8268-9bb3af731090"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMCodecInfo3
    {
        void GetCodecInfoCount(Guid guidType, out int pcCodecs);
        void GetCodecFormatCount(Guid guidType, int dwCodecIndex, out int pcFormat);
        void GetCodecFormat(Guid guidType, int dwCodecIndex, int dwFormatIndex, out IWMStreamConfig ppIStreamConfig);
        void SetCodecEnumerationSetting(Guid guidType, int dwCodecIndex, string pszName, AttrDataType Type, byte[] pValue, int dwSize);
    }

    [ComImport, Guid("5d0241ab-c32e-4585-beb0-1530e7b05ce7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMProfile
    {
        void AddStream(IWMStreamConfig pConfig);
    }

    [ComImport, Guid("32715886-6fa2-41cb-a3cd-bf6601c5ee2d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMStreamConfig
    {
        void SetStreamNumber(short wStreamNum);
        void SetConnectionName(string pwszInputName);
        void SetBitrate(int pdwBitrate);
        void SetBufferWindow(int msBufferWindow);
    }

    [ComImport, Guid("b7cf5f4d-57ed-48f4-800e-80e768e9787f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMPropertyVault
    {
        void SetProperty(string pszName, AttrDataType pType, byte[] pValue, int dwSize);
    }

    /// <summary>
    /// GetMediaType with a null pType only reports the size in pcbType; with a media type it fills
    /// it, its format block in memory for WMUtils.FreeWMMediaType to free.
    /// </summary>
    [ComImport, Guid("9f4c1b86-0e89-4ccd-a228-764f204c87fc"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMMediaProps
    {
        void GetMediaType(AMMediaType pType, ref int pcbType);
        void SetMediaType(AMMediaType pType);
    }

    [ComImport, Guid("8bdf8052-216a-4d08-8692-4d0e7e554c72"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMVideoMediaProps : IWMMediaProps
    {
        void SetMaxKeyFrameSpacing(long llTime);
        void SetQuality(int dwQuality);
    }

    [ComImport, Guid("42144897-18ea-4089-9e8e-3cbee08f3055"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMInputMediaProps : IWMMediaProps
    {
    }

    [ComImport, Guid("7cc5a95d-5561-404c-b3eb-f9a593bee565"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMWriter
    {
        void SetProfile(IWMProfile pProfile);
        void SetOutputFilename(string pwszFilename);
        void GetInputProps(int dwInputNum, out IWMInputMediaProps ppInput);
        void SetInputProps(int dwInputNum, IWMInputMediaProps pInput);
        void BeginWriting();
        void EndWriting();
        void AllocateSample(int dwSampleSize, out INSSBuffer ppSample);
        void WriteSample(int dwInputNum, long cnsSampleTime, SampleFlag dwFlags, INSSBuffer pSample);
    }

    [ComImport, Guid("e456658c-361d-477e-b95b-2a77792829be"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMWriterAdvanced
    {
        void SetLiveSource(bool fIsLiveSource);
    }

    /// <summary>
    /// The order of these members is the order of the stand-in's own table for it (ComObjects.cs).
    /// </summary>
    [ComImport, Guid("eaab8ef6-35df-4231-b621-b067ecd2119b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INSSBuffer
    {
        void SetLength(int dwLength);
        void GetBuffer(out IntPtr ppdwBuffer);
    }
}
