/*
 * Part of the WindowsMediaLib stand-in (see Writer.cs): the profile manager with its codec list,
 * profiles and stream configurations. Since the stand-in's writer stores samples as they are
 * given, its codec list is the least a list can report: for video one codec with one format,
 * labelled WVC1 (a VIDEOINFOHEADER whose frame size, rates and rectangles the caller sets), and
 * for audio one codec with one format, 16-bit stereo PCM at 44100 Hz. Codec enumeration settings
 * are taken and change nothing in that list; stream settings are kept in the configuration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    class ProfileManager : IWMProfileManager, IWMCodecInfo3
    {
        public void CreateEmptyProfile(WMVersion dwVersion, out IWMProfile ppProfile)
        {
            ppProfile = new Profile();
        }

        /// <summary>
        /// The formats of each codec of a media type, each a new configuration.
        /// </summary>
        static StreamConfig[][] Codecs(Guid type)
        {
            if (type == MediaType.Video)
            {
                var header = new VideoInfoHeader();
                header.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
                header.BmiHeader.Planes = 1;
                header.BmiHeader.BitCount = 24;
                header.BmiHeader.Compression = BitConverter.ToInt32(MediaSubType.WVC1.ToByteArray(), 0);
                return new[] { new[] { new StreamConfig(MediaType.Video, MediaSubType.WVC1, FormatType.VideoInfo, header) } };
            }
            if (type == MediaType.Audio)
            {
                var format = new WaveFormatEx { wFormatTag = 1, nChannels = 2, nSamplesPerSec = 44100, nAvgBytesPerSec = 176400, nBlockAlign = 4, wBitsPerSample = 16 };
                return new[] { new[] { new StreamConfig(MediaType.Audio, MediaSubType.PCM, FormatType.WaveEx, format) } };
            }
            return new StreamConfig[0][];
        }

        public void GetCodecInfoCount(Guid guidType, out int pcCodecs)
        {
            pcCodecs = Codecs(guidType).Length;
        }

        public void GetCodecFormatCount(Guid guidType, int dwCodecIndex, out int pcFormat)
        {
            pcFormat = Codecs(guidType)[dwCodecIndex].Length;
        }

        public void GetCodecFormat(Guid guidType, int dwCodecIndex, int dwFormatIndex, out IWMStreamConfig ppIStreamConfig)
        {
            ppIStreamConfig = Codecs(guidType)[dwCodecIndex][dwFormatIndex];
        }

        public void SetCodecEnumerationSetting(Guid guidType, int dwCodecIndex, string pszName, AttrDataType Type, byte[] pValue, int dwSize)
        {
        }
    }

    class Profile : IWMProfile
    {
        public readonly List<StreamConfig> Streams = new List<StreamConfig>();

        public void AddStream(IWMStreamConfig pConfig)
        {
            Streams.Add((StreamConfig)pConfig);
        }
    }

    /// <summary>
    /// A media type, its format block kept as bytes.
    /// </summary>
    class MediaProps : IWMMediaProps
    {
        AMMediaType type = new AMMediaType();
        byte[] format = new byte[0];

        public void GetMediaType(AMMediaType pType, ref int pcbType)
        {
            if (pType != null)
            {
                pType.majorType = type.majorType;
                pType.subType = type.subType;
                pType.fixedSizeSamples = type.fixedSizeSamples;
                pType.temporalCompression = type.temporalCompression;
                pType.sampleSize = type.sampleSize;
                pType.formatType = type.formatType;
                pType.formatSize = format.Length;
                pType.formatPtr = Marshal.AllocCoTaskMem(format.Length);
                Marshal.Copy(format, 0, pType.formatPtr, format.Length);
            }
            pcbType = Marshal.SizeOf(typeof(AMMediaType)) + format.Length;
        }

        public void SetMediaType(AMMediaType pType)
        {
            var bytes = new byte[pType.formatSize];
            Marshal.Copy(pType.formatPtr, bytes, 0, bytes.Length);
            type = new AMMediaType
            {
                majorType = pType.majorType,
                subType = pType.subType,
                fixedSizeSamples = pType.fixedSizeSamples,
                temporalCompression = pType.temporalCompression,
                sampleSize = pType.sampleSize,
                formatType = pType.formatType,
            };
            format = bytes;
        }

        /// <summary>
        /// Takes the media type of another's (both keep it unchanged from here on).
        /// </summary>
        public void CopyFrom(MediaProps other)
        {
            type = other.type;
            format = other.format;
        }

        /// <summary>
        /// Writes majortype, subtype, formattype, the format block's size and the block.
        /// </summary>
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(type.majorType.ToByteArray());
            writer.Write(type.subType.ToByteArray());
            writer.Write(type.formatType.ToByteArray());
            writer.Write(format.Length);
            writer.Write(format);
        }
    }

    class StreamConfig : MediaProps, IWMStreamConfig, IWMPropertyVault, IWMVideoMediaProps
    {
        public short StreamNumber;
        public string ConnectionName;
        public int Bitrate;
        public int BufferWindow;
        public long MaxKeyFrameSpacing;
        public int Quality;
        public readonly Dictionary<string, byte[]> Properties = new Dictionary<string, byte[]>();

        public StreamConfig(Guid majorType, Guid subType, Guid formatType, object format)
        {
            var handle = GCHandle.Alloc(format, GCHandleType.Pinned);
            try
            {
                SetMediaType(new AMMediaType
                {
                    majorType = majorType,
                    subType = subType,
                    formatType = formatType,
                    formatSize = Marshal.SizeOf(format),
                    formatPtr = handle.AddrOfPinnedObject(),
                });
            }
            finally
            {
                handle.Free();
            }
        }

        public void SetStreamNumber(short wStreamNum) { StreamNumber = wStreamNum; }
        public void SetConnectionName(string pwszInputName) { ConnectionName = pwszInputName; }
        public void SetBitrate(int pdwBitrate) { Bitrate = pdwBitrate; }
        public void SetBufferWindow(int msBufferWindow) { BufferWindow = msBufferWindow; }
        public void SetMaxKeyFrameSpacing(long llTime) { MaxKeyFrameSpacing = llTime; }
        public void SetQuality(int dwQuality) { Quality = dwQuality; }

        public void SetProperty(string pszName, AttrDataType pType, byte[] pValue, int dwSize)
        {
            var value = new byte[dwSize];
            Array.Copy(pValue, value, dwSize);
            Properties[pszName] = value;
        }
    }

    class InputProps : MediaProps, IWMInputMediaProps
    {
    }
}
