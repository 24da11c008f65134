using System.Windows.Controls;

namespace ICanAnimate2.View3.Pages
{
    /// <summary>
    /// Interaction logic for CapturePageView.xaml. CapturePageController fills and wires it.
    /// </summary>
    public partial class CapturePageView : UserControl
    {
        public CapturePageView()
        {
            InitializeComponent();
        }
    }
}
