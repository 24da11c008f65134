using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for RegistrationView.xaml
    /// </summary>
    public partial class RegistrationView : UserControl
    {
        public RegistrationView()
        {
            InitializeComponent();
            keyLabel.Text = TranslationManager.TranslateString("RegistrationKey");
            registerButton.Content = TranslationManager.TranslateString("RegistrationRegister");
            registrationCloseButton.Content = TranslationManager.TranslateString("DialogClose");
            messageOkButton.Content = TranslationManager.TranslateString("DialogOk");
        }
    }
}
