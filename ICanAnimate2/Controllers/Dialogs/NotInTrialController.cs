/*
 * Shows the not-in-trial dialog with its translated body text, formatting the value 1000 into the
 * text's placeholder, and closes the modal dialog when the close button is clicked.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System.Threading;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class NotInTrialController
    {
        public static void Build(CancellationToken lifetime, NotInTrialView view, ScreenState screenState)
        {
            var body = XamlTranslate.TranslationManager.TranslateString("NotInTrialBody");
            view.bodyBlock.Text = string.Format(body, 1000);

            view.closeButton.WhenClicked(lifetime, () =>
            {
                screenState.ShowDialog(ModalDialog.None, null);
            });
        }
    }
}
