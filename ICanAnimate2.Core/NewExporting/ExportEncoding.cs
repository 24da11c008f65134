using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using ICanAnimate2.Model;
using VideoEncoding;

namespace ICanAnimate2.NewExporting
{
    /// <summary>
    /// Runs one encoder for the exporters, 010's VideoEncoder for uncompressed AVI and
    /// NewVideoEncoder for Windows Media: each frame is drawn into a 32bpp bitmap, the layout the
    /// renderers copy out, and then into the encoder's 24bpp buffer; audio blocks are read from a
    /// 16-bit 44.1 kHz stereo stream, with silence after its end. Called on the dispatcher's
    /// thread, where the encoder also asks for frames and reports completion.
    /// </summary>
    internal static class ExportEncoding
    {
        public static void Encode(
            CancellationToken cancellation,
            string outputFile,
            ExportVideoFormat videoFormat,
            int width,
            int height,
            int fps,
            int frameCount,
            Action<Bitmap, int> renderFrame,
            Tuple<Stream, IDisposable> audio,
            Action<int> frameWritten,
            Action complete)
        {
            var frame = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            int frameIndex = 0;
            var registration = new CancellationTokenRegistration();
            Func<Bitmap, bool> fillVideoBuffer = buffer =>
            {
                if (frameIndex >= frameCount)
                {
                    return false;
                }
                renderFrame(frame, frameIndex);
                using (var graphics = Graphics.FromImage(buffer))
                {
                    graphics.DrawImageUnscaled(frame, 0, 0);
                }
                frameWritten(++frameIndex);
                return true;
            };
            Func<MediaBuffer, bool> fillAudioBuffer = buffer =>
            {
                int read = 0;
                int count;
                while (read < buffer.numBytes && (count = audio.Item1.Read(buffer.data, read, buffer.numBytes - read)) > 0)
                {
                    read += count;
                }
                Array.Clear(buffer.data, read, buffer.numBytes - read);
                return true;
            };
            Action exportComplete = () =>
            {
                registration.Dispose();
                audio.Item2.Dispose();
                frame.Dispose();
                // A cancelled export has already closed its dialog, so it is not completed.
                if (!cancellation.IsCancellationRequested)
                {
                    complete();
                }
            };
            // The encoder reports completion through this thread's dispatcher, so it can't end
            // before the registration is stored.
            if (videoFormat == ExportVideoFormat.UncompressedAvi)
            {
                registration = cancellation.Register(new VideoEncoder(outputFile, width, height, fps, VideoType.UncompressedAvi,
                    Dispatcher.CurrentDispatcher, fillVideoBuffer.Invoke, fillAudioBuffer.Invoke, exportComplete).Cancel);
            }
            else
            {
                registration = cancellation.Register(new NewVideoEncoder(
                    new NewEncoderSettings { OutputFileName = outputFile, Width = width, Height = height, Fps = fps },
                    Dispatcher.CurrentDispatcher, fillVideoBuffer.Invoke, fillAudioBuffer.Invoke, exportComplete).Cancel);
            }
        }

        public static int FrameCount(TimeSpan duration, int fps)
        {
            return (int)Math.Ceiling(duration.TotalSeconds * fps);
        }
    }
}
