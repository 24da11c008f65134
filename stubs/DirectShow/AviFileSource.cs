/*
 * Part of the DirectShow stand-in: the file source (no system video decoders can be had here).
 * It reads uncompressed AVI files: a RIFF 'AVI ' file whose first video stream holds 24-bit
 * BI_RGB frames ('NNdb' or 'NNdc' chunks in 'movi', in order; an empty chunk repeats the frame
 * before). The frame rate comes from the stream header (dwRate / dwScale), the duration from
 * the number of frames. It hands the frames on from the position it was last seeked to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static DirectShow.Api;

namespace DirectShow
{
    internal sealed unsafe class AviFileSource : SourceFilter, IMediaSeeking.Impl
    {
        readonly string path;
        readonly List<KeyValuePair<long, int>> frames = new List<KeyValuePair<long, int>>();
        readonly VideoFormat format;
        int streamCount, videoStream = -1, scale, rate, width, height, bitCount, compression;
        long position;
        int next;
        MediaSample sample;

        public AviFileSource(string path)
        {
            this.path = path;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (FourCC(reader) != "RIFF")
                    throw new InvalidDataException("Not a RIFF file: " + path);
                reader.ReadUInt32();
                if (FourCC(reader) != "AVI ")
                    throw new InvalidDataException("Not an AVI file: " + path);
                Walk(reader, reader.BaseStream.Length);
            }
            if (videoStream < 0 || bitCount != 24 || compression != 0 || scale <= 0 || rate <= 0)
                throw new InvalidDataException("No uncompressed 24-bit video stream: " + path);
            format = new VideoFormat(width, height, scale * 10000000L / rate);
            new Pin(this, _PinDirection.PINDIR_OUTPUT, Guid.Empty, MEDIATYPE_Video);
        }

        static string FourCC(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        void Walk(BinaryReader reader, long end)
        {
            Stream stream = reader.BaseStream;
            bool isVideo = false;
            while (stream.Position + 8 <= end)
            {
                string id = FourCC(reader);
                uint size = reader.ReadUInt32();
                long start = stream.Position;
                if (id == "LIST" || id == "RIFF")
                {
                    if (FourCC(reader) == "strl")
                        streamCount++;
                    Walk(reader, Math.Min(start + size, end));
                }
                else if (id == "strh")
                {
                    isVideo = FourCC(reader) == "vids" && videoStream < 0;
                    if (isVideo)
                    {
                        videoStream = streamCount - 1;
                        reader.ReadBytes(16);
                        scale = reader.ReadInt32();
                        rate = reader.ReadInt32();
                    }
                }
                else if (id == "strf" && isVideo)
                {
                    reader.ReadUInt32();
                    width = reader.ReadInt32();
                    height = reader.ReadInt32();
                    reader.ReadUInt16();
                    bitCount = reader.ReadUInt16();
                    compression = reader.ReadInt32();
                }
                else if (videoStream >= 0 && id.StartsWith(videoStream.ToString("00")) && (id.EndsWith("db") || id.EndsWith("dc")))
                {
                    if (size > 0 || frames.Count == 0)
                        frames.Add(new KeyValuePair<long, int>(start, (int)size));
                    else
                        frames.Add(frames[frames.Count - 1]);
                }
                stream.Position = start + size + (size & 1);
            }
        }

        protected override VideoFormat Format { get { return format; } }

        long Duration { get { return (long)frames.Count * scale * 10000000L / rate; } }

        public int GetDuration(long* pDuration)
        {
            *pDuration = Duration;
            return S_OK;
        }

        public int SetPositions(long* pCurrent, int dwCurrentFlags, long* pStop, int dwStopFlags)
        {
            if ((dwCurrentFlags & AM_SEEKING_PositioningBitsMask) == AM_SEEKING_AbsolutePositioning)
                position = Math.Max(0, *pCurrent);
            return S_OK;
        }

        /// <summary>
        /// Starts from the frame showing at the position.
        /// </summary>
        public override void Run()
        {
            next = (int)Math.Min(int.MaxValue, position * rate / (scale * 10000000L));
            base.Run();
        }

        protected override MediaSample NextSample(WaitHandle stopping)
        {
            if (next >= frames.Count || stopping.WaitOne(0))
                return null;
            if (sample == null)
                sample = new MediaSample(format.ImageSize);
            var data = new byte[Math.Min(frames[next].Value, format.ImageSize)];
            using (var file = File.OpenRead(path))
            {
                file.Position = frames[next].Key;
                int read = 0, n;
                while (read < data.Length && (n = file.Read(data, read, data.Length - read)) > 0)
                    read += n;
            }
            Marshal.Copy(data, 0, (IntPtr)sample.Buffer, data.Length);
            sample.Length = data.Length;
            sample.Start = next * format.AvgTimePerFrame;
            next++;
            return sample;
        }
    }
}
