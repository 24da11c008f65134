/*
 * Draws an audio waveform into a bitmap, one vertical line per pixel column. The pixel rate is
 * converted to time, and each column's time is looked up in a caller-supplied summary of byte
 * amplitudes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using ICanAnimate2.Model;

namespace ICanAnimate2.NewAudio
{
    public static class WaveformRendering
    {
        private static readonly Color WaveformColor = Color.FromArgb(64, 20, 71);

        /// <summary>
        /// Clears the Bitmap, and draws in the proper base color.
        /// </summary>
        public static void FillWaveformBitmap(Bitmap bitmap, int xStart, int xEnd, TimeSpan startPosition, double pixelsPerSecond, Func<int, byte> getSummaryEntry)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap)) {
                using (Pen waveformPen = new Pen(WaveformColor, 1)) {
                    // SourceCopy makes the clear write transparent pixels outright; SourceOver is
                    // restored so the lines blend normally.
                    graphics.CompositingMode = CompositingMode.SourceCopy;
                    graphics.Clear(Color.Transparent);
                    graphics.CompositingMode = CompositingMode.SourceOver;

                    TimeSpan t = startPosition;
                    // For example, 100 pixels per second gives each column a 10 ms step of audio
                    // time.
                    TimeSpan stepSize = TimeSpan.FromSeconds(1 / pixelsPerSecond);
                    for (int x = xStart; x < xEnd; ++x) {
                        int summaryStart = (int)(AudioSummaryCache.WaveSummaryPixelsPerSecond * t.TotalSeconds);
                        // Scales the 0–255 byte to half the bitmap height: with height 100, an
                        // entry of 255 gives 50, a line spanning the full height.
                        int minMax = getSummaryEntry(summaryStart) * bitmap.Height / (2 * 255);
                        int middle = bitmap.Height / 2;
                        if (minMax >= 1) {
                            graphics.DrawLine(waveformPen, x, middle - minMax, x, middle + minMax);
                        } else {
                            // Quiet spots that scale below one pixel still get a one-pixel mark at
                            // the centre, so silence shows as a continuous line.
                            graphics.DrawLine(waveformPen, x, middle - 1, x, middle);
                        }

                        t += stepSize;
                    }
                }
            }
        }
    }
}
