using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Model
{
    public class FrameImportTests
    {
        [Fact]
        public void APaletteImageIsResizedToAThumbnail()
        {
            // A GIF loads with a palette, as AppCommands.ImportFrames loads a chosen file; it then
            // goes to Project.CreateFrame, which can't be made under Mono (clips hold WPF colours).
            var file = new MemoryStream();
            using (var drawn = new Bitmap(64, 48))
                drawn.Save(file, ImageFormat.Gif);
            using (var still = (Bitmap)Image.FromStream(file))
            using (var thumb = ImageResizing.ResizeKeepAspect(still, ProjectStructureConstants.ThumbnailImageBounds))
                Assert.Equal(new Size(200, 150), thumb.Size);
        }
    }
}
