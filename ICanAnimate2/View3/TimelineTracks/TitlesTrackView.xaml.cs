using System.Windows.Controls;

namespace ICanAnimate2.View3.TimelineTracks
{
    /// <summary>
    /// Interaction logic for TitlesTrackView.xaml. TitlesTrackViewController fills and wires it.
    /// </summary>
    public partial class TitlesTrackView : UserControl
    {
        public TitlesTrackView()
        {
            InitializeComponent();
        }
    }
}
