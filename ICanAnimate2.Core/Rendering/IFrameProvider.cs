/*
 * Fetches a project frame's bitmap at a given quality. The Option may be empty.
 */
using System.Drawing;
using AudioLib;
using ICanAnimate2.Model;

namespace ICanAnimate2.Rendering
{
  public interface IFrameProvider
  {
    Option<ResourceRef<Bitmap>> GetFrame(Project project, Frame frame, FrameQuality quality);
  }
}
