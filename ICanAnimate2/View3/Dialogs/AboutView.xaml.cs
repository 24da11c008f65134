using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
            versionLabel.Text = TranslationManager.TranslateString("AboutVersion");
            buildLabel.Text = TranslationManager.TranslateString("AboutBuild");
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
