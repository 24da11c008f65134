/*
 * Builds a WPF user control from its markup, then sets the backgrounds of two of its named
 * elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ICanAnimate2.View
{
    /// <summary>
    /// Interaction logic for ProjectClipsView.xaml
    /// </summary>
    public partial class ProjectClipsView : UserControl
    {
        public ProjectClipsView()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates panel; FindResource throws if no
            // resource has this key.
            this.panel.Background = (Brush)FindResource("animateItPanelFill");

            this.crossbar.Background = Brushes.Transparent;

        }


    }

}
