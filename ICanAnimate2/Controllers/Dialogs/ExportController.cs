/*
 * Runs the export dialog as views swapped one after another into a single Border: setup, then
 * progress, then completion. The setup callback supplies an output type, size and format. Type 0
 * picks one file and exports the whole project into it, and type 1 picks a folder and exports
 * clips into it. A step only advances when its picker is confirmed, so dismissing a picker leaves
 * the setup view showing.
 */
using ICanAnimate2.Model;
using ICanAnimate2.NewExporting;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using Microsoft.Win32;
using System;
using System.Threading;
using System.Windows.Controls;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class ExportController
    {
        public static void Build(CancellationToken lifetime, Border viewContainer, Project project, ApplicationModel model, AppCommands commands)
        {
            // Shared by the progress and completion views, so cancelling an export and closing
            // after it both clear the modal dialog the same way.
            Action close = () => model.ScreenState.ShowDialog(ModalDialog.None, null);

            var setupView = new ExportSetup();
            viewContainer.Child = setupView;
            ExportSetupController.BuildSetup(lifetime, setupView, project, () =>
            {
                model.ScreenState.ShowDialog(ModalDialog.None, null);
            }, (outputType, size, format) =>
            {
                // The index comes from the setup view's output-type list, whose first entry is the
                // single-video option and second the separate-clips option; any other value
                // throws.
                if (outputType == 0)
                {
                    PickExportFile(project.ProjectName, format.VideoType, (filePath) =>
                    {
                        var progressView = new ExportProgress();
                        viewContainer.Child = progressView;

                        ExportProgressController.ExportAsProject(lifetime, 
                            progressView, filePath, size.Width, size.Height, format.VideoType, model, commands, project, close, () =>
                            {
                                var completeView = new ExportComplete();
                                
                                viewContainer.Child = completeView;
                                ExportCompleteController(lifetime, completeView, filePath, close);
                            });
                    });
                }
                else if (outputType == 1)
                {
                    PickExportFolder((folder) =>
                    {
                        var progressView = new ExportProgress();
                        viewContainer.Child = progressView;
                        // The clips exporter reports the first video file it wrote, and that file
                        // becomes the one the completion view opens or selects.
                        ExportProgressController.ExportAsClips(lifetime, progressView, folder, size.Width, size.Height, format.VideoType, model, commands, project, close, (firstVideoFile) =>
                        {
                            var completeView = new ExportComplete();
                            viewContainer.Child = completeView;
                            ExportCompleteController(lifetime, completeView, firstVideoFile, close);
                        });
                    });
                }
                else throw new ApplicationException("Unrecognized export type " + outputType);
            }
            );
        }

        /// <summary>
        /// Wires the completion view to the exported file: the folder button starts Explorer with
        /// /select so the file is highlighted in its folder, and the play button hands the path to
        /// the shell to open with its associated program.
        /// </summary>
        private static void ExportCompleteController(CancellationToken lifetime, ExportComplete view, string filename, Action close)
        {
            view.closeButton.WhenClicked(lifetime, close);
            view.openFolderButton.WhenClicked(lifetime, () =>
            {
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + filename + "\"");
            });
            view.playVideoButton.WhenClicked(lifetime, () =>
            {
                System.Diagnostics.Process.Start(filename);
            });
        }

        /// <summary>
        /// Offers a save dialog named after the project, with an extension that follows the format:
        /// Asf maps to .wmv and UncompressedAvi to .avi, and any other format throws before a
        /// dialog appears. The callback runs only when ShowDialog returns true.
        /// </summary>
        private static void PickExportFile(string projectName, ExportVideoFormat format, Action<string> fileSelected)
        {
            var dialog = new SaveFileDialog();
            dialog.FileName = projectName;
            if (format == ExportVideoFormat.Asf)
            {
                dialog.DefaultExt = ".wmv";
                dialog.Filter = XamlTranslate.TranslationManager.TranslateString("ExportWmvDescription") + "|*.wmv";
            }
            else if (format == ExportVideoFormat.UncompressedAvi)
            {
                dialog.DefaultExt = ".avi";
                dialog.Filter = XamlTranslate.TranslationManager.TranslateString("ExportAviSaveDialog") + "|*.avi";
            }
            else throw new ApplicationException("Unrecognized export format " + format);
            if (dialog.ShowDialog() == true)
            {
                fileSelected(dialog.FileName);
            }
        }

        private static void PickExportFolder(Action<string> folderSelected)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Browsing starts in the user's documents folder.
            dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                folderSelected(dialog.SelectedPath);
            }
        }

    }
}
