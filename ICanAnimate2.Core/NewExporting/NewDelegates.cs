/*
 * Callback signatures that fill a video bitmap or an audio buffer and return a bool.
 */
using System.Drawing;
using NewMediaBuffer = VideoEncoding.MediaBuffer;

namespace ICanAnimate2.NewExporting {
  public delegate bool NewFillVideoBufferDelegate(Bitmap buffer);
  public delegate bool NewFillAudioBufferDelegate(NewMediaBuffer buffer);
}
