/*
 * Starts an export and shows its progress, letting the user abort it. Both methods create a fresh
 * cancellation source per export and pass its token to the exporter, along with a callback that
 * moves the progress bar. The cancel button cancels that token and then runs the caller's
 * cancelled action. The export token is separate from the view's lifetime, and in this code only
 * the cancel button cancels it.
 */
using ICanAnimate2.Model;
using ICanAnimate2.NewExporting;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Threading;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class ExportProgressController
    {
        public static void ExportAsProject(CancellationToken lifetime, ExportProgress view, string filePath, int width, int height, ExportVideoFormat videoType,
            ApplicationModel model, AppCommands commands, Project project, Action cancelled, Action complete)
        {
            var exportCancellationSrc = new CancellationTokenSource();

            var exporter = new SingleVideoExporter(model);
            exporter.ExportProject(exportCancellationSrc.Token, project, filePath, width, height, videoType, (x) =>
            {
                view.progress.Value = x;
            }, complete);

            view.cancelButton.WhenClicked(lifetime, () =>
            {
                exportCancellationSrc.Cancel();
                cancelled();
            });
        }

        public static void ExportAsClips(CancellationToken lifetime, ExportProgress view, string folderPath, int width, int height, ExportVideoFormat videoType, ApplicationModel appModel,
            AppCommands commands, Project project, Action cancelled, Action<string> complete)
        {
            var exportCancellationSrc = new CancellationTokenSource();

            var exporter = new ClipsExporter(appModel);
            // Same wiring as ExportAsProject, except that completion receives a file path from the
            // clips exporter.
            exporter.ExportClips(exportCancellationSrc.Token, project, folderPath, width, height, videoType, (x) =>
            {
                view.progress.Value = x;
            }, complete);

            view.cancelButton.WhenClicked(lifetime, () =>
            {
                exportCancellationSrc.Cancel();
                cancelled();
            });
        }

    }
}
