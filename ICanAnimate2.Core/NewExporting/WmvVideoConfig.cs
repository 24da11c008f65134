/*
 * Chooses the video stream configuration by enumerating every video codec format, after asking
 * each codec for VBR and one pass. Only WVC1 formats are accepted, and accepting one also
 * configures it. Bitrate, buffer window, constant-quality VBR, key-frame spacing, quality, frame
 * size and frame rate are all written into that stream configuration. The first accepted format
 * wins; otherwise the first enumerated format is used unconfigured. Either way it gets the
 * caller's stream number and the connection name video.
 */
using System;
using WindowsMediaLib;
using WindowsMediaLib.Defs;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ICanAnimate2.NewExporting
{
    public static partial class WmvVideoConfig
    {
        public static IWMStreamConfig FindVideoCodec(
            IWMProfileManager profileManager,
            int streamNum,
            int width,
            int height,
            int bitrate,
            int timePerFrame)
        {
            var codecInfo = (IWMCodecInfo3)profileManager;
            IWMStreamConfig firstCodec = null;
            IWMStreamConfig matchingCodec = null;

            //Find a codec for the specific size
            WithCodecFormats(codecInfo,
                config =>
                {
                    // firstCodec is set before AcceptFormat runs, so the fallback exists even if
                    // AcceptFormat throws on that same format.
                    if (firstCodec == null) firstCodec = config;
                    // Once a match is found, the null check short-circuits, so AcceptFormat
                    // configures at most one format.
                    if (matchingCodec == null && AcceptFormat(config, width, height, bitrate, timePerFrame))
                        matchingCodec = config; 
                });

            //Use the matching codec, or fall back to the first
            var codec = matchingCodec != null ? matchingCodec : firstCodec;
            if (codec != null)
            {
                codec.SetStreamNumber((short)streamNum);
                codec.SetConnectionName("video");
            }
            return codec;
        }

        static bool AcceptFormat(IWMStreamConfig config, int width, int height, int bitrate, int timePerFrame)
        {
            var mediaType = GetMediaType(config);
            var vault = (IWMPropertyVault)config;
            var mediaProps = (IWMVideoMediaProps)config;
            try
            {
                // Non-WVC1 formats return before any setting is changed.
                if (mediaType.subType != MediaSubType.WVC1)
                    return false;
                config.SetBitrate(bitrate);
                // 5000 << 1 passes a buffer window of 10000.
                config.SetBufferWindow(5000 << 1);
                {
                    byte[] data = BitConverter.GetBytes(1);
                    vault.SetProperty("_VBRENABLED", AttrDataType.BOOL, data, data.Length); // enable variable bitrate encoding
                }
                // When "VBR Enabled" is on (TRUE), the encoder takes a constant quality level and adapts bitrate to achieve it. (Constant quality VBR mode.)
                vault.SetProperty("_VBRQUALITY", AttrDataType.DWORD, BitConverter.GetBytes(95), 4);
                // When "VBR Enabled" is off (FALSE), the encoder takes a constant bitrate, and adapts quality to achieve it. (Constant bitrate mode.)
                vault.SetProperty("_RMAX", AttrDataType.DWORD, BitConverter.GetBytes(0), 4);
                vault.SetProperty("_BMAX", AttrDataType.DWORD, BitConverter.GetBytes(0), 4);

                //We just want to use the default codec settings, but set the frame size
                var vidHeader = new VideoInfoHeader();
                // The codec's default header is read, and only the rectangles, bitrate, time per
                // frame and bitmap size are changed, so its other defaults are kept.
                Marshal.PtrToStructure(mediaType.formatPtr, vidHeader);
                vidHeader.SrcRect = new Rectangle(0, 0, width, height);
                vidHeader.TargetRect = new Rectangle(0, 0, width, height);
                mediaProps.SetMaxKeyFrameSpacing(5000000);
                mediaProps.SetQuality(95);
                vidHeader.BitRate = bitrate;
                vidHeader.AvgTimePerFrame = timePerFrame;
                vidHeader.BmiHeader.Width = width;
                vidHeader.BmiHeader.Height = height;
                vidHeader.BmiHeader.Size = 0;
                // StructureToPtr with fDeleteOld set to true overwrites the header in the media
                // type's own format block.
                Marshal.StructureToPtr(vidHeader, mediaType.formatPtr, true);

                // SetMediaType gets a pointer to a pinned copy of the edited header. formatPtr is
                // restored before the outer finally, so FreeWMMediaType frees the media type's own
                // format block and never sees the managed pinned address.
                var pinnedHeader = GCHandle.Alloc(vidHeader, GCHandleType.Pinned);
                var formatPtr = mediaType.formatPtr;
                try
                {
                    mediaType.formatPtr = pinnedHeader.AddrOfPinnedObject();
                    mediaProps.SetMediaType(mediaType);
                }
                finally
                {
                    mediaType.formatPtr = formatPtr;
                    pinnedHeader.Free();
                }
                return true;
            }
            finally
            {
                WMUtils.FreeWMMediaType(mediaType);
            }
        }

        /// <summary>
        /// NOTE: This is just for video codecs
        ///
        /// This method enumerates through the codec/format pairs that are available for the specified codec info object,
        /// and calls the specified delegate method for each.
        /// </summary>
        static void WithCodecFormats(IWMCodecInfo3 codecInfo, Action<IWMStreamConfig> action)
        {
            int numCodecs;
            codecInfo.GetCodecInfoCount(MediaType.Video, out numCodecs);
            // Errors from the enumeration settings are ignored, so a codec that rejects them is
            // still enumerated with its defaults.
            for (int i = 0; i < numCodecs; ++i)
            {
                try
                {
                    byte[] enable;

                    enable = BitConverter.GetBytes(1);
                    codecInfo.SetCodecEnumerationSetting(MediaType.Video, i, "_VBRENABLED", AttrDataType.BOOL, enable, enable.Length);

                    enable = BitConverter.GetBytes(1);
                    codecInfo.SetCodecEnumerationSetting(MediaType.Video, i, "_PASSESUSED", AttrDataType.DWORD, enable, enable.Length);
                }
                catch(Exception ex)
                {
                }

                int numFormats = 0;
                codecInfo.GetCodecFormatCount(MediaType.Video, i, out numFormats);
                for (int j = 0; j < numFormats; ++j)
                {
                    // Each format is handled in its own try. A failing GetCodecFormat or an
                    // exception from the callback, including AcceptFormat, skips only that format
                    // and the search goes on.
                    try
                    {
                        IWMStreamConfig streamConfig;
                        codecInfo.GetCodecFormat(MediaType.Video, i, j, out streamConfig);
                        action(streamConfig);
                    }
                    catch(Exception ex)
                    {
                    }
                }
            }
        }
    }
}
