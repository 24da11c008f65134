/*
 * Picks an audio stream configuration for the Windows Media profile by enumerating the formats of
 * every audio codec. The first format seen is kept as a fallback. The first one whose WAVEFORMATEX
 * matches the requested rate, channel count and sample size is preferred. The chosen configuration
 * gets the caller's stream number and a connection name before it is returned.
 */
using System;
using System.Text;
using WindowsMediaLib;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace ICanAnimate2.NewExporting
{
    public static partial class WmvAudioConfig
    {
        public static IWMStreamConfig FindAudioCodec(
            IWMProfileManager profileManager,
            int streamNum,
            int samplesPerSec,
            int numChannels,
            int bitsPerSample)
        {
            // The cast is a COM interface query on the same profile manager object, giving access
            // to codec enumeration.
            var codecInfo = (IWMCodecInfo3)profileManager;
            IWMStreamConfig firstCodec = null;
            IWMStreamConfig matchingCodec = null;

            WithCodecFormats(codecInfo,
                config =>
                {
                    if (firstCodec == null)
                        firstCodec = config;
                    if (matchingCodec == null &&
                        AcceptFormat(config, samplesPerSec, numChannels, bitsPerSample))
                        matchingCodec = config;
                });

            // For a request of 44100 Hz, 2 channels and 16 bits, a format with exactly those
            // values wins. If none matches, the first enumerated format is used. Null is returned
            // only when no audio format is enumerated at all.
            var codec = matchingCodec != null ? matchingCodec : firstCodec;
            if (codec != null)
            {
                codec.SetStreamNumber((short)streamNum);

                // Note that the connection name can be anything, really. It's just a sort of comment?
                // Windows doesn't seem to care what you use here, it's just important that it's set.
                codec.SetConnectionName("audio"); 
            }
            return codec;
        }

        static bool AcceptFormat(
            IWMStreamConfig config,
            int samplesPerSec,
            int numChannels,
            int bitsPerSample)
        {
            var mt = GetMediaType(config);
            try
            {
                // Formats that are not WAVEFORMATEX can't be compared, so they are rejected; the
                // media type is freed in finally on every return path.
                if (mt.formatType != FormatType.WaveEx)
                    return false;
                var format = new WaveFormatEx();
                Marshal.PtrToStructure(mt.formatPtr, format);
                return format.nSamplesPerSec == samplesPerSec
                    && format.nChannels == numChannels
                    && format.wBitsPerSample == bitsPerSample;
            }
            finally
            {
                WMUtils.FreeWMMediaType(mt);
            }
        }

        /// <summary>
        /// Used with WmvAudioConfig.FindAudioCodec.
        ///
        /// This method enumerates through the codec/format pairs that are available for the specified codec info object,
        /// and calls the specified delegate method for each.
        /// 
        /// Note that this is just for audio codecs.
        /// </summary>
        /// <param name="codecInfo">
        /// The codec info.
        /// </param>
        /// <param name="action">
        /// The action.
        /// </param>
        static void WithCodecFormats(IWMCodecInfo3 codecInfo, Action<IWMStreamConfig> action)
        {
            int numCodecs;
            // Enumeration settings are applied to each codec before its formats are read, turning
            // VBR off and asking for one pass. A codec that rejects either setting is still
            // enumerated with its defaults.
            codecInfo.GetCodecInfoCount(MediaType.Audio, out numCodecs);
            for (int i = 0; i < numCodecs; ++i)
            {
                try
                {
                    byte[] enable;

                    enable = BitConverter.GetBytes(0);
                    codecInfo.SetCodecEnumerationSetting(MediaType.Audio, i, "_VBRENABLED", AttrDataType.BOOL, enable, enable.Length);

                    enable = BitConverter.GetBytes(1);
                    codecInfo.SetCodecEnumerationSetting(MediaType.Audio, i, "_PASSESUSED", AttrDataType.DWORD, enable, enable.Length);
                }
                catch (Exception ex)
                {
                }

                int numFormats = 0;
                codecInfo.GetCodecFormatCount(MediaType.Audio, i, out numFormats);
                for (int j = 0; j < numFormats; ++j)
                {
                    IWMStreamConfig streamConfig;
                    // Unlike the video enumeration, a failure here is not caught, and it ends the
                    // whole search.
                    codecInfo.GetCodecFormat(MediaType.Audio, i, j, out streamConfig);
                    action(streamConfig);
                }
            }
        }
    }
}
