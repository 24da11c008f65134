using System;
using System.Drawing;

namespace ICanAnimate2.CaptureNew {
  // When the user asks for a bitmap from some external thread,
  // it can be prone to a race condition where it's about to be disposed.
  // So going to the easy approach: Ref/deref-style locking:
  // - keep track of "in use" count
  // - client needs to request in a callback in order for things to resolve in a timely manner
  public class LiveFrameBuffer {
    private Bitmap latestSample = null;
    private int usageCount = 0;

    public LiveFrameBuffer() {
    }

    /// <summary>
    /// The clone belongs to the caller, who must dispose it; the shared bitmap is never handed out
    /// by this method.
    /// </summary>
    public Bitmap CloneLatest() {
      lock (this) {
        return (latestSample == null) ?
          null :
          (Bitmap)latestSample.Clone();
      }
    }

    /// <summary>
    /// The action runs outside the lock but while the usage count holds the bitmap alive; it may
    /// receive null.
    /// </summary>
    public void WithLatest(Action<Bitmap> action) {
      lock (this) {
        usageCount++;
      }
      try {
        action(latestSample);
      }
      finally {
        lock (this) {
          usageCount--;
        }
      }
    }

    /// <summary>
    /// Returns false and skips the update while any reader is active; getNewValue is only called
    /// when the replace actually happens.
    /// </summary>
    public bool ReplaceIfNotInUse(Func<Bitmap> getNewValue) {
      bool didReplace = false;
      lock (this) {
        if (usageCount == 0) {
          if (latestSample != null) {
            latestSample.Dispose();
          }
          latestSample = getNewValue();
          didReplace = true;
        }
      }
      return didReplace;
    }
  }
}
