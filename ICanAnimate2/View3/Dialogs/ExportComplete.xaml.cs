using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportComplete.xaml
    /// </summary>
    public partial class ExportComplete : UserControl
    {
        public ExportComplete()
        {
            InitializeComponent();
            completeText.Text = TranslationManager.TranslateString("ExportCompleteText");
            playVideoButton.Content = TranslationManager.TranslateString("ExportPlayVideo");
            openFolderButton.Content = TranslationManager.TranslateString("ExportOpenFolder");
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
