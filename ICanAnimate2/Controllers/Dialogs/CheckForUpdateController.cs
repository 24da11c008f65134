/*
 * Fills the check-for-update dialog. It first shows a checking message with the download button
 * hidden, then starts UpdateChecker.Check, and its callback replaces the message according to the
 * result's status. Only an available update reveals the download button, whose click opens the
 * result's download address. The close button clears the modal dialog.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class CheckForUpdateController
    {
        public static void Build(CancellationToken lifetime, CheckForUpdateView view, ScreenState screenState)
        {
            view.message.Text = XamlTranslate.TranslationManager.TranslateString("UpdatesChecking");
            view.downloadButton.Visibility = Visibility.Hidden;

            UpdateChecker.Check(result =>
            {
                // Error, update available and every other status each set their own message; any
                // other status is treated as already having the latest version.
                if (result.Status == UpdateStatus.Error)
                {
                    view.message.Text = XamlTranslate.TranslationManager.TranslateString("UpdatesError");
                }
                else if (result.Status == UpdateStatus.UpdateAvailable)
                {
                    view.downloadButton.Visibility = Visibility.Visible;
                    view.downloadButton.WhenClicked(lifetime, () =>
                    {
                        Process.Start(result.DownloadUrl);
                    });
                    view.message.Text = XamlTranslate.TranslationManager.TranslateString("UpdatesAvailable");
                }
                else
                {
                    view.message.Text = XamlTranslate.TranslationManager.TranslateString("UpdatesHaveLatest");
                }
            });

            view.closeButton.WhenClicked(lifetime, () =>
            {
                screenState.ShowDialog(ModalDialog.None, null);
            });
        }
    }

}
