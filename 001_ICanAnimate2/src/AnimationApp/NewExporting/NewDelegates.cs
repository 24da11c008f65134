using System.Drawing;

namespace AnimationApp.NewExporting {
  /// <summary>
  /// The return value indicates whether the buffer was filled.
  /// </summary>
  public delegate bool NewFillVideoBufferDelegate(Bitmap buffer);
  public delegate bool NewFillAudioBufferDelegate(NewMediaBuffer buffer);
}
