using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for ShareView.xaml
    /// </summary>
    public partial class ShareView : UserControl
    {
        public ShareView()
        {
            InitializeComponent();
            progressText.Text = TranslationManager.TranslateString("ShareInProgress");
            completeText.Text = TranslationManager.TranslateString("ShareComplete");
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
