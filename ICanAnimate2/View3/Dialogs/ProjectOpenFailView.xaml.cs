using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for ProjectOpenFailView.xaml
    /// </summary>
    public partial class ProjectOpenFailView : UserControl
    {
        public ProjectOpenFailView()
        {
            InitializeComponent();
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
