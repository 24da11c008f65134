/*
 * Part of the DirectShow stand-in: the AVI multiplexer and the file writer behind it, in one
 * filter (made by ICaptureGraphBuilder2::SetOutputFileName). Each connected input pin is one
 * stream of an uncompressed AVI: 24-bit RGB video as 'NNdb' chunks of BI_RGB frames at the
 * format's frame rate, or PCM audio as 'NNwb' chunks. Running writes the headers, then each
 * sample as it arrives; when every input has ended, or the graph stops, it writes the 'idx1'
 * index and fills in the headers' sizes and counts. The end of every input completes the graph.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static DirectShow.Api;

namespace DirectShow
{
    internal sealed class AviMux : Filter
    {
        readonly string path;
        readonly object fileLock = new object();
        readonly List<Tuple<string, long, int>> index = new List<Tuple<string, long, int>>();
        Pin[] streams;
        int[] chunks;
        long[] bytes;
        bool[] ended;
        BinaryWriter file;
        long moviStart;

        public AviMux(string path)
        {
            this.path = path;
            new Pin(this, _PinDirection.PINDIR_INPUT, Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Takes video and audio; as the real multiplexer, it offers a new input pin once one is taken.
        /// </summary>
        public override bool Accepts(Pin input, MediaFormat format)
        {
            new Pin(this, _PinDirection.PINDIR_INPUT, Guid.Empty, Guid.Empty);
            return true;
        }

        public override void Run()
        {
            lock (fileLock)
            {
                streams = Pins.Where(x => x.Connected != null).ToArray();
                chunks = new int[streams.Length];
                bytes = new long[streams.Length];
                ended = new bool[streams.Length];
                index.Clear();
                file = new BinaryWriter(File.Create(path));
                WriteHeaders(0, 0);
            }
        }

        public override void Stop()
        {
            lock (fileLock)
                Close();
        }

        public override unsafe int Receive(Pin input, MediaSample sample)
        {
            lock (fileLock)
            {
                int stream = Array.IndexOf(streams, input);
                if (file == null || stream < 0)
                    return VFW_E_WRONG_STATE;
                var data = new byte[sample.Length];
                Marshal.Copy((IntPtr)sample.Buffer, data, 0, data.Length);
                string id = stream.ToString("00") + (input.Format is VideoFormat ? "db" : "wb");
                index.Add(Tuple.Create(id, file.BaseStream.Position - moviStart, data.Length));
                file.Write(Encoding.ASCII.GetBytes(id));
                file.Write(data.Length);
                file.Write(data);
                if ((data.Length & 1) != 0)
                    file.Write((byte)0);
                chunks[stream]++;
                bytes[stream] += data.Length;
            }
            return S_OK;
        }

        public override void EndOfStream(Pin input)
        {
            lock (fileLock)
            {
                ended[Array.IndexOf(streams, input)] = true;
                if (file == null || !ended.All(x => x))
                    return;
                Close();
            }
            if (Graph != null)
                Graph.Notify(EC_COMPLETE);
        }

        void Close()
        {
            if (file == null)
                return;
            long moviEnd = file.BaseStream.Position;
            file.Write(Encoding.ASCII.GetBytes("idx1"));
            file.Write(index.Count * 16);
            foreach (var entry in index)
            {
                // AVIIF_KEYFRAME: every uncompressed frame stands alone.
                file.Write(Encoding.ASCII.GetBytes(entry.Item1));
                file.Write(0x10);
                file.Write((int)entry.Item2);
                file.Write(entry.Item3);
            }
            long end = file.BaseStream.Position;
            file.Seek(0, SeekOrigin.Begin);
            WriteHeaders(moviEnd, end);
            file.Dispose();
            file = null;
        }

        /// <summary>
        /// Writes everything before the first chunk of 'movi', with the sizes of a file whose
        /// 'movi' list ends at moviEnd and which ends at end.
        /// </summary>
        void WriteHeaders(long moviEnd, long end)
        {
            var video = streams.Select(x => x.Format).OfType<VideoFormat>().FirstOrDefault();
            int frames = video == null ? 0 : chunks[Array.FindIndex(streams, x => x.Format == video)];
            var hdrl = List("hdrl", new[] { Chunk("avih", Ints(video == null ? 0 : (int)(video.AvgTimePerFrame / 10), 0, 0, 0x10, frames, 0,
                streams.Length, 0, video == null ? 0 : video.Width, video == null ? 0 : Math.Abs(video.Height), 0, 0, 0, 0)) }
                .Concat(streams.Select((x, i) => List("strl", new[] { StreamHeader(x.Format, i), StreamFormat(x.Format) }))));
            file.Write(Encoding.ASCII.GetBytes("RIFF"));
            file.Write((int)Math.Max(0, end - 8));
            file.Write(Encoding.ASCII.GetBytes("AVI "));
            file.Write(hdrl);
            file.Write(Encoding.ASCII.GetBytes("LIST"));
            moviStart = file.BaseStream.Position + 4;
            file.Write((int)Math.Max(0, moviEnd - moviStart));
            file.Write(Encoding.ASCII.GetBytes("movi"));
        }

        byte[] StreamHeader(MediaFormat format, int stream)
        {
            var video = format as VideoFormat;
            if (video != null)
                return Chunk("strh", Encoding.ASCII.GetBytes("vids"), Ints(0, 0, 0, 0, (int)video.AvgTimePerFrame, 10000000, 0,
                    chunks[stream], video.ImageSize, -1, 0, 0, video.Width | Math.Abs(video.Height) << 16));
            var wave = ((AudioFormat)format).Wave;
            return Chunk("strh", Encoding.ASCII.GetBytes("auds"), Ints(0, 0, 0, 0, wave.nBlockAlign, (int)wave.nAvgBytesPerSec, 0,
                (int)(bytes[stream] / wave.nBlockAlign), 0, -1, wave.nBlockAlign, 0, 0));
        }

        static byte[] StreamFormat(MediaFormat format)
        {
            var video = format as VideoFormat;
            if (video != null)
                return Chunk("strf", Ints(40, video.Width, video.Height, 1 | 24 << 16, 0, video.ImageSize, 0, 0, 0, 0));
            var wave = ((AudioFormat)format).Wave;
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(wave.wFormatTag);
                writer.Write(wave.nChannels);
                writer.Write(wave.nSamplesPerSec);
                writer.Write(wave.nAvgBytesPerSec);
                writer.Write(wave.nBlockAlign);
                writer.Write(wave.wBitsPerSample);
                writer.Write((ushort)0);
            }
            return Chunk("strf", stream.ToArray());
        }

        static byte[] Ints(params int[] values)
        {
            var result = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, result, 0, result.Length);
            return result;
        }

        static byte[] Chunk(string id, params byte[][] parts)
        {
            var data = parts.SelectMany(x => x).ToArray();
            return Encoding.ASCII.GetBytes(id).Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();
        }

        static byte[] List(string type, IEnumerable<byte[]> parts)
        {
            return Chunk("LIST", new[] { Encoding.ASCII.GetBytes(type) }.Concat(parts).ToArray());
        }
    }
}
