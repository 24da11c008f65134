/*
 * Part of the DirectShow stand-in: the file source (no system video decoders can be had here).
 * It reads the first video stream of two kinds of file, if its frames are 24-bit BI_RGB:
 * - uncompressed AVI: a RIFF 'AVI ' file ('NNdb' or 'NNdc' chunks in 'movi', in order; an empty
 *   chunk repeats the frame before). The frame rate comes from the stream header (dwRate /
 *   dwScale), the duration from the number of frames.
 * - the files of the WindowsMediaLib stand-in's writer ("WMSI", its inputs' media types, then the
 *   samples; see stubs/WindowsMediaLib/Writer.cs): the first input of video type with a
 *   VIDEOINFOHEADER gives the size and format, its samples the frames and their times; the last
 *   frame lasts the format's AvgTimePerFrame.
 * It hands the frames on from the one showing at the position it was last seeked to.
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
    internal sealed unsafe class FileSource : SourceFilter, IMediaSeeking.Impl
    {
        readonly string path;
        readonly List<KeyValuePair<long, int>> frames = new List<KeyValuePair<long, int>>();
        readonly List<long> starts = new List<long>();
        readonly VideoFormat format;
        int streamCount, videoStream = -1, scale, rate, width, height, bitCount, compression;
        long position, duration;
        int next;
        MediaSample sample;

        public FileSource(string path)
        {
            this.path = path;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                string kind = FourCC(reader);
                if (kind == "WMSI")
                    format = ReadSamples(reader);
                else if (kind != "RIFF")
                    throw new InvalidDataException("Not a RIFF file: " + path);
                else
                {
                    reader.ReadUInt32();
                    if (FourCC(reader) != "AVI ")
                        throw new InvalidDataException("Not an AVI file: " + path);
                    Walk(reader, reader.BaseStream.Length);
                    if (videoStream >= 0 && bitCount == 24 && compression == 0 && scale > 0 && rate > 0)
                    {
                        format = new VideoFormat(width, height, scale * 10000000L / rate);
                        for (int i = 0; i < frames.Count; i++)
                            starts.Add((long)i * scale * 10000000L / rate);
                        duration = (long)frames.Count * scale * 10000000L / rate;
                    }
                }
            }
            if (format == null)
                throw new InvalidDataException("No uncompressed 24-bit video stream: " + path);
            new Pin(this, _PinDirection.PINDIR_OUTPUT, Guid.Empty, MEDIATYPE_Video);
        }

        /// <summary>
        /// Reads a WindowsMediaLib stand-in file after its "WMSI": the video input's format, and
        /// its samples as the frames.
        /// </summary>
        VideoFormat ReadSamples(BinaryReader reader)
        {
            // The documented MEDIATYPE_Video and FORMAT_VideoInfo, which that writer stores.
            var video = new Guid("73646976-0000-0010-8000-00aa00389b71");
            var videoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
            VideoFormat result = null;
            int inputs = reader.ReadInt32(), videoInput = -1;
            for (int input = 0; input < inputs; input++)
            {
                var major = new Guid(reader.ReadBytes(16));
                reader.ReadBytes(16);
                var formatType = new Guid(reader.ReadBytes(16));
                byte[] block = reader.ReadBytes(reader.ReadInt32());
                if (videoInput >= 0 || major != video || formatType != videoInfo || block.Length < sizeof(tagVIDEOINFOHEADER))
                    continue;
                videoInput = input;
                fixed (byte* pointer = block)
                {
                    var mediaType = new _AMMediaType { formattype = FORMAT_VideoInfo, pbFormat = pointer };
                    result = VideoFormat.FromMediaType(&mediaType);
                }
            }
            Stream stream = reader.BaseStream;
            while (stream.Position + 20 <= stream.Length)
            {
                int input = reader.ReadInt32();
                long time = reader.ReadInt64();
                reader.ReadInt32();
                int length = reader.ReadInt32();
                if (input == videoInput)
                {
                    frames.Add(new KeyValuePair<long, int>(stream.Position, length));
                    starts.Add(time);
                }
                stream.Position += length;
            }
            if (result != null)
                duration = starts.Count == 0 ? 0 : starts[starts.Count - 1] + result.AvgTimePerFrame;
            return result;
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

        protected override MediaFormat Format { get { return format; } }

        public int GetDuration(long* pDuration)
        {
            *pDuration = duration;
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
            next = position >= duration ? frames.Count : Math.Max(0, starts.FindLastIndex(frames.Count - 1, x => x <= position));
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
            sample.Start = starts[next];
            next++;
            return sample;
        }
    }
}
