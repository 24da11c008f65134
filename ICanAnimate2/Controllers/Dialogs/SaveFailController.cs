/*
 * Fills the save-failure dialog from the autosave controller, updating the attempt count and the
 * latest error text whenever they change. Closing the dialog shuts down the whole application.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System.Threading;
using System.Windows;
using XamlTranslate;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class SaveFailController
    {
        public static void Build(CancellationToken lifetime, SaveFailView view, AutosaveController autoSave)
        {          
            view.closeButton.WhenClicked(lifetime, () => Application.Current.Shutdown());

            autoSave.NumberOfSaveFails.LatestValue(lifetime, (int value) =>
            {
                string attemptsText = string.Format(TranslationManager.TranslateString("SaveErrorAttempts"), value);
                view.attemptsText.Text = attemptsText;
            });

            autoSave.CurrentSaveError.LatestValue(lifetime, (string value) =>
            {
                string lastErrorString = TranslationManager.TranslateString("SaveErrorLastError") + ": " + value;
                view.lastErrorText.Text = lastErrorString;
            });
        }
    }
}
