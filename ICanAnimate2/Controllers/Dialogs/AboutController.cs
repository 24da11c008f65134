/*
 * Fills the about dialog with the entry assembly's version and translated text, and wires its
 * close button to hide the dialog for as long as the lifetime token runs.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Reflection;
using System.Threading;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class AboutController
    {
        public static void Build(CancellationToken lifetime, AboutView view, ScreenState screenState)
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;

            view.versionString.Text = string.Format("{0}.{1}", version.Major, version.Minor);
            view.buildString.Text = string.Format("{0}", version.Revision);
            view.titleBlock.Text = XamlTranslate.TranslationManager.TranslateString("MenuAbout") + " " + ApplicationConstants.SkuSettings.ApplicationTitle;
            view.creditsBlock.Text = XamlTranslate.TranslationManager.TranslateString("AboutCredits") + " " + "Jordan Ellis";
            view.closeButton.WhenClicked(lifetime, () =>
            {
                screenState.ShowDialog(ModalDialog.None, null);
            });
        }
    }
}
