/*
 * Shows share progress. Progress text appears first; completion text and a close button appear
 * once the progress future reports Completed. Changes are received through PropertyChanged, and
 * the handler is removed when lifetime is cancelled.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class ShareController
    {
        public static void Build(CancellationToken lifetime, ShareView view, ShareProgressFuture progress, ScreenState screenState)
        {
            // The close button starts hidden, so the dialog cannot be closed before the share
            // completes.
            view.progressText.Visibility = Visibility.Visible;
            view.completeText.Visibility = Visibility.Hidden;
            view.closeButton.Visibility = Visibility.Hidden;

            view.closeButton.WhenClicked(lifetime, () => screenState.ShowDialog(ModalDialog.None, null));

            EventObserver.Listen<PropertyChangedEventHandler, PropertyChangedEventArgs>
            (
                lifetime,
                h => progress.PropertyChanged += h,
                h => progress.PropertyChanged -= h,
                args =>
                {
                    // Both the property name and the value are checked, so Completed changing back
                    // to false does not switch the view. A failed save shows its error instead.
                    if (args.PropertyName == "Completed" && progress.Completed)
                    {
                        // Without an error, the view's own completion text is left as it is; with
                        // one, the translated failure text and the error message replace it.
                        if (progress.Error != null)
                            view.completeText.Text = XamlTranslate.TranslationManager.TranslateString("ShareFail") + "\n" + progress.Error.Message;
                        view.progressText.Visibility = Visibility.Hidden;
                        view.completeText.Visibility = Visibility.Visible;
                        view.closeButton.Visibility = Visibility.Visible;
                    }

                    // Every Progress change is copied straight to the bar, so the bar's range must
                    // match the values the future reports.
                    if (args.PropertyName == "Progress")
                    {
                        view.progressBar.Value = progress.Progress;
                    }
                }
            );

        }
    }
}
