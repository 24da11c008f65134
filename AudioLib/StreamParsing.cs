/*
 * Turns a raw wav or mp3 stream into a playable WaveStream wrapped in Some, or None when it cannot
 * be parsed. Wav float data is reduced to 16-bit, mp3 is always decoded to PCM and brought to
 * 16-bit 44.1 kHz, and wav is brought to that format only when requiresPcm16at44khz is set. All
 * exceptions are caught, so callers test IsSome instead of handling errors.
 */
using System;
using System.IO;
using System.Text;
using NAudio.Wave;

namespace AudioLib
{
    public static class StreamParsing
    {
        public static Option<WaveStream> GetStream(Stream source, AudioType type, bool requiresPcm16at44khz)
        {
            switch (type)
            {
                case AudioType.Wave:
                    return GetWavStream(source, requiresPcm16at44khz);
                case AudioType.MP3:
                    return GetMp3Stream(source);
                default:
                    // Types other than wav and mp3 give None without touching the stream.
                    return new None<WaveStream>();
            }
        }

        public static Option<WaveStream> GetWavStream(Stream source, bool requiresPcm16at44khz)
        {
            try
            {
                WaveStream stream = new WaveFileReader(source);
                if (stream.WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat)
                {
                    stream = new Wave32To16Stream(stream);
                }
                else if (stream.WaveFormat.Encoding == WaveFormatEncoding.Pcm)
                {
                    // PCM data still goes through the converter and the block-align wrapper,
                    // giving the same chain as decoded mp3.
                    stream = WaveFormatConversionStream.CreatePcmStream(stream);
                    stream = new BlockAlignReductionStream(stream);
                }
                else
                {
                    // Any other encoding throws here and becomes None in the catch below after a
                    // console message.
                    throw new NotSupportedException("Wave file encoding not supported: " + stream.WaveFormat.Encoding);
                }

                if (requiresPcm16at44khz)
                {
                    if (stream.WaveFormat.BitsPerSample == 24)
                    {
                        // 24-bit data is reduced to 16-bit first, so only the sample rate may
                        // still need converting.
                        stream = new Wave24To16Stream(stream);
                    }

                    if (stream.WaveFormat.BitsPerSample != 16 || stream.WaveFormat.SampleRate != 44100)
                    {
                        // Example: a 16-bit 48 kHz stereo file is resampled to 44.1 kHz and keeps
                        // its two channels.
                        stream = new WaveFormatConversionStream(new WaveFormat(44100, 16, stream.WaveFormat.Channels), stream);
                    }
                }
                return new Some<WaveStream>(stream);
            }
            catch (Exception e)
            {
                Console.WriteLine("error opening audio file: " + e.Message);
                return new None<WaveStream>();
            }
        }

        public static Option<WaveStream> GetMp3Stream(Stream source)
        {
            try
            {
                WaveStream stream = new Mp3FileReader(source);
                stream = WaveFormatConversionStream.CreatePcmStream(stream);
                stream = new BlockAlignReductionStream(stream);

                if (stream.WaveFormat.BitsPerSample != 16 || stream.WaveFormat.SampleRate != 44100)
                {
                    stream = new WaveFormatConversionStream(new WaveFormat(44100, 16, stream.WaveFormat.Channels), stream);
                }

                return new Some<WaveStream>(stream);
            }
            catch
            {
                return new None<WaveStream>();
            }
        }
    }
}
