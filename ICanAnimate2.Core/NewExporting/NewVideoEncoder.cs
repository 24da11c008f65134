/*
 * Encodes a stop-motion export on a dedicated thread that starts as soon as the encoder is
 * constructed. Each pass of the loop asks the caller, on the dispatcher's thread, for one block of
 * audio and one video frame. It copies each into a Windows Media sample and advances a shared
 * timestamp by one frame duration. The loop ends when the video callback reports no more frames or
 * when Cancel has set the flag, or when a write or fill fails. The writer is then finished and
 * released, and exportComplete is raised on the dispatcher.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using NewMediaBuffer = VideoEncoding.MediaBuffer;

namespace ICanAnimate2.NewExporting
{
    public class NewVideoEncoder
    {
        /// <summary>
        /// Writer handles from CreateEncoder, used and released by the worker thread.
        /// </summary>
        WmvEncoderState encoderState;
        NewEncoderSettings settings;
        Dispatcher dispatcher;
        NewFillVideoBufferDelegate fillVideoBuffer;
        NewFillAudioBufferDelegate fillAudioBuffer;
        Action exportComplete;
        Thread workerThread;
        /// <summary>
        /// Set by Cancel from any thread and read by the worker after each frame, both under a lock
        /// on this instance.
        /// </summary>
        bool cancelled = false;

        //
        // Implementation
        //
        public NewVideoEncoder(
            NewEncoderSettings settings,
            Dispatcher dispatcher,
            NewFillVideoBufferDelegate fillVideoBuffer,
            NewFillAudioBufferDelegate fillAudioBuffer,
            Action exportComplete)
        {
            this.settings = settings;
            this.dispatcher = dispatcher;
            this.fillVideoBuffer = fillVideoBuffer;
            this.fillAudioBuffer = fillAudioBuffer;
            this.exportComplete = exportComplete;
            // All fields are assigned before Start, so the worker sees them. The thread is a
            // foreground thread, so the process stays alive until the export finishes.
            this.workerThread = new Thread(this.EncoderThread);
            workerThread.Start();
        }

        void EncoderThread()
        {
            //
            // Setup
            //
            var frameDuration = TimeSpan.FromSeconds(1.0 / this.settings.Fps);
            int audioBlockAlign = 4;
            // Bytes of 16-bit stereo audio per frame are 44100 samples times 4 bytes. At 25 fps,
            // 0.04 s × 176400 = 7056 bytes, which is already a multiple of 4.
            int audioBufferSize = (int)(frameDuration.TotalSeconds * (44100 * audioBlockAlign));
            audioBufferSize = (audioBufferSize / audioBlockAlign) * audioBlockAlign; // Round to multiple of 4 bytes = 16 bits, 2 channels
            encoderState = WmvEncoding.CreateEncoder(
                                    this.settings.OutputFileName,
                                    this.settings.Width,
                                    this.settings.Height,
                                    this.settings.Fps,
                                    PixelFormat.Format24bppRgb, 
                                    true,
                                    44100, // samples per second
                                    2, // channels
                                    16, //bits per sample
                                    audioBufferSize);
            WmvEncoding.Begin(encoderState);

            // Main Loop
            var finishedVideo = false;
            TimeSpan time = TimeSpan.Zero;
            Bitmap videoBuffer = new Bitmap(
                settings.Width,
                settings.Height,
                PixelFormat.Format24bppRgb);
            NewMediaBuffer audioBuffer = new NewMediaBuffer();
            audioBuffer.numBytes = audioBufferSize;
            audioBuffer.data = new byte[audioBuffer.numBytes];
            int frameCount = 0;
            try
            {
                while (!finishedVideo)
                {
                    Trace.WriteLine("Frame " + frameCount + ": ");

                    // Write audio
                    this.dispatcher.Invoke((Action)(() =>
                        this.fillAudioBuffer(audioBuffer)), null);

                    // The array is pinned so its address stays fixed while the sample callback copies
                    // from it; input 1 is the audio input set up in CreateEncoder.
                    var handle = GCHandle.Alloc(audioBuffer.data, GCHandleType.Pinned);
                    WmvEncoding.WriteSample(encoderState, 1, time.Ticks, audioBuffer.numBytes, false,
                        buf => CopyMemory(buf, handle.AddrOfPinnedObject(), (uint)audioBuffer.numBytes));
                    handle.Free();

                    // Write video
                    this.dispatcher.Invoke(((Action)(()=> 
                        finishedVideo = !fillVideoBuffer(videoBuffer))), null);

                    // On the last pass audio has already been written but no frame follows, so the
                    // audio runs one block past the final frame.
                    if (!finishedVideo)
                    {
                        var lockData = videoBuffer.LockBits(
                            new Rectangle(0, 0, videoBuffer.Width, videoBuffer.Height),
                            System.Drawing.Imaging.ImageLockMode.ReadOnly,
                            videoBuffer.PixelFormat);
                        // Stride can be negative for bottom-up bitmaps, so its absolute value times
                        // the height gives the byte count of the locked rows.
                        int dataSize = Math.Abs(lockData.Stride * lockData.Height);
                        WmvEncoding.WriteSample(encoderState, 0, time.Ticks, dataSize, false,
                            buf => CopyMemory(buf, lockData.Scan0, (uint)dataSize));
                        videoBuffer.UnlockBits(lockData);
                    }
                    time += frameDuration;
                    ++frameCount;

                    // Cancellation is checked only after a whole pass, so a frame in progress is
                    // always completed and the file is still ended and released normally.
                    lock (this)
                    {
                        if (this.cancelled)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed write or fill ends the export with the frames written so far.
                Trace.WriteLine("Export failed: " + ex);
            }

            //
            // Clean up
            //
            WmvEncoding.End(encoderState);
            WmvEncoding.Dispose(encoderState);
            videoBuffer.Dispose();
            this.dispatcher.Invoke(((Action)(()=>
                this.exportComplete())), null);
        }

        public void Cancel()
        {
            lock (this)
            {
                this.cancelled = true;
            }
        }

        /// <summary>
        /// Copies the memory.
        /// 
        /// Wrapper for Win32 function.
        /// </summary>
        /// <param name="Destination">The destination.</param>
        /// <param name="Source">The source.</param>
        /// <param name="Length">The length.</param>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
    }
}
