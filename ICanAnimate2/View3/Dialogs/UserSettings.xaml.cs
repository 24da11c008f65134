using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for UserSettings.xaml
    /// </summary>
    public partial class UserSettings : UserControl
    {
        public UserSettings()
        {
            InitializeComponent();
            languageLabel.Text = TranslationManager.TranslateString("UserSettingsLanguage");
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
