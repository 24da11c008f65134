using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for CheckForUpdateView.xaml
    /// </summary>
    public partial class CheckForUpdateView : UserControl
    {
        public CheckForUpdateView()
        {
            InitializeComponent();
            downloadButton.Content = TranslationManager.TranslateString("UpdatesDownload");
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
