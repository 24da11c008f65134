using System.Windows.Controls;

namespace ICanAnimate2.View3.TimelineTracks
{
    /// <summary>
    /// Interaction logic for VideoTrackView.xaml. VideoTrackController fills and wires it.
    /// </summary>
    public partial class VideoTrackView : UserControl
    {
        public VideoTrackView()
        {
            InitializeComponent();
        }
    }
}
