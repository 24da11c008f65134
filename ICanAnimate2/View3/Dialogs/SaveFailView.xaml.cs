using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for SaveFailView.xaml
    /// </summary>
    public partial class SaveFailView : UserControl
    {
        public SaveFailView()
        {
            InitializeComponent();
            titleText.Text = TranslationManager.TranslateString("SaveErrorTitle");
            closeButton.Content = TranslationManager.TranslateString("SaveErrorClose");
        }
    }
}
