using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportProgress.xaml
    /// </summary>
    public partial class ExportProgress : UserControl
    {
        public ExportProgress()
        {
            InitializeComponent();
            progressText.Text = TranslationManager.TranslateString("ExportInProgress");
            cancelButton.Content = TranslationManager.TranslateString("DialogCancel");
        }
    }
}
