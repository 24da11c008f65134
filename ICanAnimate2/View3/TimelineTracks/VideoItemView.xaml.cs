using System.Windows.Controls;

namespace ICanAnimate2.View3.TimelineTracks
{
    /// <summary>
    /// Interaction logic for VideoItemView.xaml. One video clip; the controller sets its width, name, poster frame and outline.
    /// </summary>
    public partial class VideoItemView : UserControl
    {
        public VideoItemView()
        {
            InitializeComponent();
        }
    }
}
