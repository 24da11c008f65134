/*
 * Wraps the Windows Media Format writer for one export. CreateEncoder builds a profile with a
 * video stream and an optional audio stream, creates the writer and describes the uncompressed
 * input it will be fed. The caller must then call Begin, write samples with WriteSample, call End
 * and finally Dispose, all with the same WmvEncoderState. Input 0 takes raw RGB frames and input 1
 * takes PCM audio. Each sample is copied in by a caller callback and written with up to three
 * attempts.
 */
using System;
using System.Drawing;
using WindowsMediaLib;
using WindowsMediaLib.Defs;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace ICanAnimate2.NewExporting
{
    public static class WmvEncoding
    {
        const long TicksPerMs = 10000;
        const int WMV2FourCC = 0x32564D57;
        const int WAVE_FORMAT_PCM = 1;

        public static WmvEncoderState CreateEncoder(
            string outputFile,
            int width,
            int height,
            int fps,
            System.Drawing.Imaging.PixelFormat pixelFormat,
            bool hasAudio,
            int samplesPerSec,
            int numChannels,
            int bitsPerSample,
            int audioBufferSize // should be about 1/fps secs
            )
        {
            var state = new WmvEncoderState();

            //Create the managers and profile
            IWMProfileManager profileManager;
            WMUtils.WMCreateProfileManager(out profileManager);
            var profile = CreateProfile(
                profileManager,
                width,
                height,
                fps,
                hasAudio,
                samplesPerSec,
                numChannels,
                bitsPerSample);

            //Create the Writer
            WMUtils.WMCreateWriter(IntPtr.Zero, out state.writer);
            // IWMWriterAdvanced is another interface on the same writer object, kept for release
            // in Dispose. SetProfile has to come before the GetInputProps calls below, since the
            // writer's inputs come from the profile's streams.
            state.writerAdvanced = (IWMWriterAdvanced)state.writer;

            //Set the data
            state.writer.SetProfile(profile);
            state.writer.SetOutputFilename(outputFile);
            state.writerAdvanced.SetLiveSource(false);

            //Video input
            int inputNum;
            IWMInputMediaProps inputProps;
            AMMediaType inputType;
            GCHandle inputTypeHandle;

            //Setup audio
            if (hasAudio)
            {
                //Load the basic info
                var align = bitsPerSample * numChannels;
                // For 16-bit stereo, align is 32 bits, so nBlockAlign is 4 bytes and
                // nAvgBytesPerSec is 32 × 44100 / 8 = 176400.
                var avgBytesPerSec = align * samplesPerSec / 8;
                var format = new WaveFormatEx();
                format.cbSize = 0;
                format.nBlockAlign = (short)(align / 8);
                format.nAvgBytesPerSec = avgBytesPerSec;
                format.nSamplesPerSec = samplesPerSec;
                format.nChannels = (short)numChannels;
                format.wBitsPerSample = (short)bitsPerSample;
                format.wFormatTag = WAVE_FORMAT_PCM;

                //Setup the AMMedia type
                var audioInputType = new AMMediaType();
                audioInputType.majorType = MediaType.Audio;
                audioInputType.subType = MediaSubType.PCM;
                audioInputType.fixedSizeSamples = true;
                audioInputType.temporalCompression = false;
                // Each audio sample unit is one block, so sampleSize equals nBlockAlign.
                audioInputType.sampleSize = format.nBlockAlign;
                audioInputType.formatType = FormatType.WaveEx;
                audioInputType.unkPtr = IntPtr.Zero;
                // cbSize is 0, so the format block is exactly one WaveFormatEx.
                audioInputType.formatSize = Marshal.SizeOf(typeof(WaveFormatEx)) + format.cbSize;

                //Get the input (stream num 1 for audio)
                const int AUDIO_INPUT = 1;
                IWMInputMediaProps audioInputProps;
                state.writer.GetInputProps(AUDIO_INPUT, out audioInputProps);
                // The format is pinned only for the SetMediaType call, and formatPtr is cleared
                // afterwards so no pointer to unpinned memory stays in the media type.
                var handle = GCHandle.Alloc(format, GCHandleType.Pinned);
                try
                {
                    audioInputType.formatPtr = handle.AddrOfPinnedObject();
                    audioInputProps.SetMediaType(audioInputType);
                }
                finally
                {
                    handle.Free();
                    audioInputType.formatPtr = IntPtr.Zero;
                }
                // Stores the audio media type on input 1.
                state.writer.SetInputProps(AUDIO_INPUT, audioInputProps);
            }

            //Create the input type for video
            inputNum = 0;
            state.writer.GetInputProps(inputNum, out inputProps);
            inputType = new AMMediaType();

            //Setup some sample values (with the default codec)
            var vidHeader = new VideoInfoHeader();
            vidHeader.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            vidHeader.BmiHeader.Width = width;
            // A negative height describes a top-down image, matching the row order LockBits gives
            // for a GDI+ bitmap.
            vidHeader.BmiHeader.Height = -height;
            vidHeader.BmiHeader.Planes = 1;
            vidHeader.BmiHeader.Compression = 0;
            vidHeader.BmiHeader.ImageSize = 0;
            vidHeader.BmiHeader.XPelsPerMeter = 0;
            vidHeader.BmiHeader.YPelsPerMeter = 0;
            vidHeader.BmiHeader.ClrUsed = 0;
            vidHeader.BmiHeader.ClrImportant = 0;
            // Only these three GDI+ formats map to an uncompressed RGB subtype; any other format
            // throws before the writer gets a video input type.
            switch (pixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    inputType.subType = MediaSubType.RGB24;
                    vidHeader.BmiHeader.BitCount = 24;
                    break;

                case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
                    inputType.subType = MediaSubType.RGB555;
                    vidHeader.BmiHeader.BitCount = 16;
                    break;

                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    inputType.subType = MediaSubType.RGB32;
                    vidHeader.BmiHeader.BitCount = 32;
                    break;

                default:
                    throw new Exception("Unrecognized Pixelformat in bitmap");
            }
            vidHeader.SrcRect = new Rectangle(0, 0, width, height);
            vidHeader.TargetRect = vidHeader.SrcRect;
            // At 640×480 and 24 bits, ImageSize is 921600 bytes. At 25 fps, BitRate becomes
            // 23040000 and AvgTimePerFrame becomes 400000, in the 100-nanosecond units that
            // TimeSpan ticks also use.
            vidHeader.BmiHeader.ImageSize = width * height * vidHeader.BmiHeader.BitCount / 8;
            vidHeader.BitRate = vidHeader.BmiHeader.ImageSize * fps;
            vidHeader.BitErrorRate = 0;
            vidHeader.AvgTimePerFrame = (int)((long)10000000 / fps);

            //Bind the sample
            inputType.majorType = MediaType.Video;
            inputType.fixedSizeSamples = true;
            inputType.temporalCompression = false;
            // Every frame is one fixed-size sample of ImageSize bytes.
            inputType.sampleSize = vidHeader.BmiHeader.ImageSize;
            inputType.formatType = FormatType.VideoInfo;
            inputType.unkPtr = IntPtr.Zero;
            inputType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
            inputTypeHandle = GCHandle.Alloc(vidHeader, GCHandleType.Pinned);
            try
            {
                inputType.formatPtr = inputTypeHandle.AddrOfPinnedObject();
                inputProps.SetMediaType(inputType);
            }
            finally
            {
                inputTypeHandle.Free();
                inputType.formatPtr = IntPtr.Zero;
            }
            // Stores the video media type on input 0.
            state.writer.SetInputProps(inputNum, inputProps);
            return state;

        }

        public static void Begin(WmvEncoderState state)
        {
            // Must follow CreateEncoder and come before any WriteSample.
            state.writer.BeginWriting();
        }

        public static void End(WmvEncoderState state)
        {
            state.writer.EndWriting();
        }

        /// <summary>
        /// Releases both interface references taken in CreateEncoder; the state can't be used for
        /// writing afterwards.
        /// </summary>
        public static void Dispose(WmvEncoderState state)
        {
            Marshal.ReleaseComObject(state.writerAdvanced);
            Marshal.ReleaseComObject(state.writer);
        }

        public static void WriteSample(WmvEncoderState state, int stream, long timeStamp, int sampleSize, bool cleanPoint, Action<IntPtr> fillBuffer)
        {
            INSSBuffer buffer;
            // The writer allocates the sample buffer and fillBuffer receives its address.
            // SetLength then marks sampleSize bytes as valid, however many bytes fillBuffer
            // actually wrote.
            state.writer.AllocateSample(sampleSize, out buffer);
            try
            {
                //Acquire the buffer and let the caller fill it
                IntPtr bufferPtr;
                buffer.GetBuffer(out bufferPtr);
                fillBuffer(bufferPtr);

                //Mark how many bytes are in the buffer and write the sample
                buffer.SetLength(sampleSize);
                TryNTimes(3, () =>
                    state.writer.WriteSample(stream, timeStamp, cleanPoint ? SampleFlag.CleanPoint : SampleFlag.None, buffer));
            }
            finally
            {
                // The buffer reference is released whether the write succeeded or threw.
                if (buffer != null)
                {
                    Marshal.ReleaseComObject(buffer);
                    buffer = null;
                }
            }
        }

        /// <summary>
        /// Attempts 1 to maxTries-1 swallow their exception through the filter and loop again,
        /// while the last attempt's exception propagates. With maxTries 3, fail, fail, succeed
        /// returns normally, and three failures rethrow the third exception.
        /// </summary>
        static void TryNTimes(int maxTries, Action action)
        {
            int i = 0;
            while (true)
            {
                try
                {
                    ++i;
                    action();
                    return;
                }
                catch when (i < maxTries) { }
            }
        }

        public static IWMProfile CreateProfile(
            IWMProfileManager profileManager,
            int width,
            int height,
            int fps,
            bool hasAudio,
            int samplesPerSec,
            int numChannels,
            int bitsPerSample)
        {
            var manager2 = (IWMCodecInfo3)profileManager;
            IWMProfile profile;
            // The empty profile gets the video stream as stream 1 and, when requested, the audio
            // stream as stream 2. The rest of the code addresses the video input as 0 and the
            // audio input as 1.
            profileManager.CreateEmptyProfile(WMVersion.v9_0, out profile);

            // 24000000 is passed as the target bitrate, and the time per frame is 10000000 / fps,
            // so 25 fps gives 400000.
            var codec = WmvVideoConfig.FindVideoCodec(
                profileManager,
                1,
                width,
                height,
                24000000,
                (int)(10000000.0 / fps));
            profile.AddStream(codec);

            if (hasAudio)
            {
                var audioCodec = WmvAudioConfig.FindAudioCodec(
                    profileManager,
                    2,
                    samplesPerSec,
                    numChannels,
                    bitsPerSample);
                profile.AddStream(audioCodec);
            }
            return profile;
        }
    }
}
