using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.View3.Dialogs
{
    /// <summary>
    /// Interaction logic for TimelapseView.xaml
    /// </summary>
    public partial class TimelapseView : UserControl
    {
        public TimelapseView()
        {
            InitializeComponent();
            intervalLabel.Text = TranslationManager.TranslateString("TimelapseInterval");
            // In TimeUnits order: the controller casts the selected index to the enum.
            timeUnits.Items.Add(TranslationManager.TranslateString("TimelapseSeconds"));
            timeUnits.Items.Add(TranslationManager.TranslateString("TimelapseMinutes"));
            startButton.Content = TranslationManager.TranslateString("TimelapseStart");
            stopButton.Content = TranslationManager.TranslateString("TimelapseStop");
            closeButton.Content = TranslationManager.TranslateString("DialogClose");
        }
    }
}
