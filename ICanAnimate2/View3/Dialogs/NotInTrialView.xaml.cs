using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for NotInTrialView.xaml
    /// </summary>
    public partial class NotInTrialView : UserControl
    {
        public NotInTrialView()
        {
            InitializeComponent();
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
