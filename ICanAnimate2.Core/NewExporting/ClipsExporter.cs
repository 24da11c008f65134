using System;
using System.IO;
using System.Linq;
using System.Threading;
using ICanAnimate2.Model;

namespace ICanAnimate2.NewExporting
{
    /// <summary>
    /// Exports each clip of the project as a video of its own in one folder, one after the other,
    /// each with its own audio. An unregistered copy draws the trial watermark on every frame.
    /// </summary>
    public class ClipsExporter
    {
        private readonly ApplicationModel appModel;

        public ClipsExporter(ApplicationModel appModel)
        {
            this.appModel = appModel;
        }

        /// <summary>
        /// Files are named after the project and the clip's place in it ("Name 01.wmv"), with the
        /// extension of the chosen format. Progress runs from 0 to 1 over the frames of all clips;
        /// completion hands on the first file.
        /// </summary>
        public void ExportClips(CancellationToken cancellation, Project project, string folder, int width, int height,
            ExportVideoFormat videoFormat, Action<double> progress, Action<string> completeWithFirstFile)
        {
            int fps = (int)project.Fps.Current;
            var clips = project.Clips.ToList();
            var frameCounts = clips.Select(x => ExportEncoding.FrameCount(x.Duration(), fps)).ToList();
            int totalFrames = frameCounts.Sum();
            bool showWatermark = !appModel.RegistrationConfig.IsRegistered();
            var renderController = appModel.MediaRendering.RenderController;
            string extension = videoFormat == ExportVideoFormat.UncompressedAvi ? ".avi" : ".wmv";
            Func<int, string> clipFile = index =>
                Path.Combine(folder, string.Format("{0} {1:00}{2}", project.ProjectName, index + 1, extension));

            Action<int, int> exportFrom = null;
            exportFrom = (clipIndex, framesBefore) =>
            {
                if (clipIndex == clips.Count)
                {
                    completeWithFirstFile(clips.Count > 0 ? clipFile(0) : null);
                    return;
                }
                var clip = clips[clipIndex];
                ExportEncoding.Encode(cancellation, clipFile(clipIndex), videoFormat, width, height, fps, frameCounts[clipIndex],
                    (frame, index) => renderController.RenderClipFrame(frame, project, clip,
                        clip.GetFrameIndex(TimeSpan.FromSeconds((double)index / fps)), showWatermark),
                    AudioPlayback.GetClipAudioStream16(project, clip),
                    written => progress((double)(framesBefore + written) / totalFrames),
                    () => exportFrom(clipIndex + 1, framesBefore + frameCounts[clipIndex]));
            };
            exportFrom(0, 0);
        }
    }
}
