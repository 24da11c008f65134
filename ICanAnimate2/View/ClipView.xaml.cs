/*
 * Builds the clip editing view. After the XAML loads, the constructor wraps several control
 * properties in UIValue objects exposed through getter-only IUIValue properties: undo/redo enabled
 * state, display size, timeline scale and frame rate, the zoom slider, the play toggle and the
 * timeline's horizontal offset. It then ties the play button's checked state to swapping its play
 * and stop icons, and applies theme resources. Each wrapper holds a control created by
 * InitializeComponent, so the wrappers are only meaningful after construction.
 */
using Transitionals;
using Transitionals.Controls;
using TimelineLib;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ICanAnimate2.View
{
    using ICanAnimate2.View2;
    using ICanAnimate2.WpfHelpers;

    /// <summary>
    /// Interaction logic for ClipView.xaml
    /// </summary>
    public partial class ClipView : System.Windows.Controls.UserControl
    {
        private UIValue canUndo;
        public IUIValue CanUndo { get { return canUndo; } }

        private UIValue canRedo;
        public IUIValue CanRedo { get { return canRedo; } }

        private UIValue displayWidth;
        public IUIValue DisplayWidth { get { return displayWidth; } }

        private UIValue displayHeight;
        public IUIValue DisplayHeight { get { return displayHeight; } }

        private UIValue timelinePixelsPerSecond;
        public IUIValue TimelinePixelsPerSecond { get { return timelinePixelsPerSecond; } }

        private UIValue timelineFramesPerSecond;
        public IUIValue TimelineFramesPerSecond { get { return timelineFramesPerSecond; } }

        private UIValue zoomSliderValue;
        public IUIValue ZoomSliderValue { get { return zoomSliderValue; } }

        private UIValue playChecked;
        public IUIValue PlayChecked { get { return playChecked; } }

        private PropertyUIValue timelineHorizontalScroll;
        public IUIValue TimelineHorizontalScroll { get { return timelineHorizontalScroll; } }

        /// <summary>
        /// Token source whose token scopes the play-button listener set up in the constructor.
        /// </summary>
        CancellationTokenSource viewLifetime = new CancellationTokenSource();

        public ClipView()
        {
            // Must run first, because the named controls wrapped below are only assigned by
            // InitializeComponent; wrapping them earlier would pass null.
            InitializeComponent();

            #region connect UI properties
            canUndo = new UIValue(undoButton, UIElement.IsEnabledProperty);
            // IsEnabledProperty here is the same inherited UIElement.IsEnabledProperty used for
            // the undo button.
            canRedo = new UIValue(redoButton, IsEnabledProperty);
            displayWidth = new UIValue(displayContainer, WidthProperty);
            displayHeight = new UIValue(displayContainer, HeightProperty);
            timelinePixelsPerSecond = new UIValue(timelineControl, TimelineControl.PixelsPerSecondProperty);
            timelineFramesPerSecond = new UIValue(timelineControl, TimelineControl.FramesPerSecondProperty);
            zoomSliderValue = new UIValue(zoomSlider, Slider.ValueProperty);
            playChecked = new UIValue(playButton, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
            // Unlike the other wrappers, this one addresses the offset by CLR property name and by
            // the name of its change event, not by a dependency property.
            timelineHorizontalScroll = new PropertyUIValue(timelineControl, "HorizontalOffset", "HorizontalOffsetChanged");
            #endregion

            // Setup various handlers
            BindingListener.WhenChanged<bool?>(viewLifetime.Token, playButton, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                value =>
                {
                    // Comparing with true treats a null (indeterminate) check state like
                    // unchecked, so the play icon shows. Hidden rather than Collapsed keeps both
                    // icons' layout space, so swapping them does not shift the button contents.
                    playIcon.Visibility = value == true ? Visibility.Hidden : Visibility.Visible;
                    stopIcon.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                });


            // Theming
            tabArea.Background = (Brush)FindResource("animateItTabAreaFill");
            // Registers the themed template under the local key TabControlTemplate so lookups from
            // inside this view resolve to it; FindResource throws if the theme key cannot be
            // found.
            this.Resources.Add("TabControlTemplate", FindResource("animateItTabTemplate"));

            Panel.SetZIndex(tabHeaderContainer, 0);
        }
    }
}
