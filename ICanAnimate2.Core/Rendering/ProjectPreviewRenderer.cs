/*
 * Renders NumPreviewFrames evenly spaced 120×90 thumbnails of a project through RenderController,
 * at Thumb quality and without a watermark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICanAnimate2.Model;
using System.Drawing;

namespace ICanAnimate2.Rendering
{
    public class ProjectPreviewRenderer
    {
        private readonly RenderController renderController;

        public ProjectPreviewRenderer(RenderController renderController)
        {
            this.renderController = renderController;
        }

        public IEnumerable<Bitmap> RenderPreviewFrames(Project project)
        {
            var previewCount = DocumentEnumeration.DocumentConstants.NumPreviewFrames;
            // Integer tick division: 10 s over 5 previews gives offsets of 0, 2, 4, 6 and 8 s, so
            // the last thumbnail falls short of the end.
            var frameInterval = TimeSpan.FromTicks(project.GetTotalDuration().Ticks / previewCount);

            // The sequence is lazy, so each enumeration renders again and allocates new bitmaps
            // that the caller owns.
            return Enumerable.Range(0, previewCount)
                .Select(index =>
                {
                    var offset = TimeSpan.FromTicks(frameInterval.Ticks * index);
                    var image = new Bitmap(120, 90, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                    renderController.RenderProjectFrame(image, project, offset, FrameQuality.Thumb, false);
                    return image;
                });
        }

    }
}
