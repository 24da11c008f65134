using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for ProjectSettingsView.xaml
    /// </summary>
    public partial class ProjectSettingsView : UserControl
    {
        public ProjectSettingsView()
        {
            InitializeComponent();
            fpsLabel.Text = TranslationManager.TranslateString("ProjectSettingsFps");
            aspectRatiosLabel.Text = TranslationManager.TranslateString("ProjectSettingsAspectRatio");
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
