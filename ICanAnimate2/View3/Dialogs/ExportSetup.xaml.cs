using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportSetup.xaml
    /// </summary>
    public partial class ExportSetup : UserControl
    {
        public ExportSetup()
        {
            InitializeComponent();
            formatsLabel.Text = TranslationManager.TranslateString("ExportFormat");
            sizesLabel.Text = TranslationManager.TranslateString("ExportSize");
            outputTypesLabel.Text = TranslationManager.TranslateString("ExportOutputType");
            exportButton.Content = TranslationManager.TranslateString("ExportStart");
            cancelButton.Content = TranslationManager.TranslateString("DialogCancel");
        }
    }
}
