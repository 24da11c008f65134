/*
 * Fills the language combo with each language TranslationManager offers and preselects the current
 * one. A new choice is written to ViewState.CurUILanguage, which other screens listen to, such as
 * the clip screen's transition labels.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using XamlTranslate;
using UserSettings = ICanAnimate2.View3.Dialogs.UserSettings;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class UserSettingsController
    {
        /// <summary>
        /// Wraps a culture so the combo box shows its native name.
        /// </summary>
        private class LanguageEntry
        {
            private CultureInfo cultureInfo;
            public CultureInfo CultureInfo {get { return cultureInfo; }}

            public LanguageEntry(CultureInfo cultureInfo)
            {
                this.cultureInfo = cultureInfo;
            }

            public override string ToString()
            {
                return cultureInfo.NativeName;
            }
        }

        public static void Build(System.Threading.CancellationToken lifetime, UserSettings view, ScreenState screenState, AppCommands commands)
        {
            foreach (CultureInfo culture in TranslationManager.Instance.Languages)
            {
                LanguageEntry entry = new LanguageEntry(culture);
                view.languageCombo.Items.Add(entry);

                // If no offered culture equals the current language, nothing is preselected.
                if (TranslationManager.Instance.CurrentLanguage.Equals(culture))
                {
                    view.languageCombo.SelectedItem = entry;
                }
            }

            WpfEventObserver.SelectionChanged(lifetime, view.languageCombo, () =>
            {
                LanguageEntry entry = (LanguageEntry)view.languageCombo.SelectedItem;
                screenState.ViewState.CurUILanguage.Current = entry.CultureInfo;
            });

            view.closeButton.WhenClicked(lifetime, () => screenState.ShowDialog(ModalDialog.None, null));
        }
    }
}
