using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for ImportView.xaml
    /// </summary>
    public partial class ImportView : UserControl
    {
        public ImportView()
        {
            InitializeComponent();
            nameLabel.Text = TranslationManager.TranslateString("ImportName");
            invalidLabel.Text = TranslationManager.TranslateString("ImportInvalidName");
            nameUsedLabel.Text = TranslationManager.TranslateString("ImportNameInUse");
            okButton.Content = TranslationManager.TranslateString("DialogOk");
            cancelButton.Content = TranslationManager.TranslateString("DialogCancel");
            importingText.Text = TranslationManager.TranslateString("ImportInProgress");
        }
    }
}
