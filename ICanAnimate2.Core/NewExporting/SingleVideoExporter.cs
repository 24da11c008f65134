using System;
using System.Threading;
using ICanAnimate2.Model;

namespace ICanAnimate2.NewExporting
{
    /// <summary>
    /// Exports the whole project as one video: its clips in order with their transitions, each
    /// frame rendered at full quality, over the project's mixed audio. An unregistered copy
    /// draws the trial watermark on every frame.
    /// </summary>
    public class SingleVideoExporter
    {
        private readonly ApplicationModel appModel;

        public SingleVideoExporter(ApplicationModel appModel)
        {
            this.appModel = appModel;
        }

        /// <summary>
        /// Progress runs from 0 to 1 over the frames written.
        /// </summary>
        public void ExportProject(CancellationToken cancellation, Project project, string outputFile, int width, int height,
            ExportVideoFormat videoFormat, Action<double> progress, Action complete)
        {
            int fps = (int)project.Fps.Current;
            int frameCount = ExportEncoding.FrameCount(project.GetTotalDuration(), fps);
            bool showWatermark = !appModel.RegistrationConfig.IsRegistered();
            var renderController = appModel.MediaRendering.RenderController;

            ExportEncoding.Encode(cancellation, outputFile, videoFormat, width, height, fps, frameCount,
                (frame, index) => renderController.RenderProjectFrame(frame, project,
                    TimeSpan.FromSeconds((double)index / fps), FrameQuality.Raw, showWatermark),
                AudioPlayback.GetProjectAudioStream16(project),
                written => progress((double)written / frameCount),
                complete);
        }
    }
}
