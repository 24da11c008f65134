using System.Windows.Controls;

namespace ICanAnimate2.View3.TimelineTracks
{
    /// <summary>
    /// Interaction logic for TitlesItemView.xaml. One titles clip; the controller sets its width, text and outline.
    /// </summary>
    public partial class TitlesItemView : UserControl
    {
        public TitlesItemView()
        {
            InitializeComponent();
        }
    }
}
