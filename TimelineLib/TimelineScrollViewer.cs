/*
 * Lays out three ScrollViewers, a centre area plus a top header and a left header, and makes the
 * headers follow the centre: its horizontal scrolling drives the top and its vertical scrolling
 * drives the left. Content given through CenterContent, LeftContent and TopContent is copied into
 * the matching viewer both when the template is applied and on every later change, so it does not
 * matter whether content is set before or after the template.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace TimelineLib
{
    public class TimelineScrollViewer : Control
    {
        const double DefaultSmallChange = 50;

        /// <summary>
        /// The centre viewer drives all scrolling; the left and top viewers are moved only through
        /// its ScrollChanged handler.
        /// </summary>
        private ScrollViewer centerContentPresenter;
        private ScrollViewer leftContentPresenter;
        private ScrollViewer topContentPresenter;

        #region Dependency Properties

        public static readonly DependencyProperty CenterContentProperty = DependencyProperty.Register(
            "CenterContent",
            typeof(object),
            typeof(TimelineScrollViewer),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(CenterContentChanged))
        );
        public static readonly DependencyProperty LeftContentProperty = DependencyProperty.Register(
            "LeftContent",
            typeof(object),
            typeof(TimelineScrollViewer),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(LeftContentChanged))
        );
        public static readonly DependencyProperty TopContentProperty = DependencyProperty.Register(
            "TopContent",
            typeof(object),
            typeof(TimelineScrollViewer),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(TopContentChanged))
        );

        #endregion

        static TimelineScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineScrollViewer), new FrameworkPropertyMetadata(typeof(TimelineScrollViewer)));
        }

        public TimelineScrollViewer()
        {
        }

        /// <summary>
        /// Null until OnApplyTemplate finds PART_CenterPresenter.
        /// </summary>
        public ScrollViewer CenterScrollViewer
        {
            get { return centerContentPresenter; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            centerContentPresenter = GetTemplateChild("PART_CenterPresenter") as ScrollViewer;
            leftContentPresenter = GetTemplateChild("PART_LeftPresenter") as ScrollViewer;
            topContentPresenter = GetTemplateChild("PART_TopPresenter") as ScrollViewer;

            if (centerContentPresenter != null)
            {
                // Content set before the template existed has only been stored in the property, so
                // it is handed to the viewers here.
                centerContentPresenter.Content = CenterContent;
                centerContentPresenter.ScrollChanged += new ScrollChangedEventHandler(centerContentPresenter_ScrollChanged);
            }

            if (leftContentPresenter != null)
            {
                leftContentPresenter.Content = LeftContent;
                // Swallowing the wheel keeps the headers from scrolling on their own, because only
                // the centre viewer pushes offsets to them.
                leftContentPresenter.PreviewMouseWheel += (s, e) => { e.Handled = true; };
            }

            if (topContentPresenter != null)
            {
                topContentPresenter.Content = TopContent;
                topContentPresenter.PreviewMouseWheel += (s, e) => { e.Handled = true; };
            }
        }

        /// <summary>
        /// Runs for every ScrollChanged of the centre viewer, including vertical scrolls and
        /// viewport or extent changes, so HorizontalOffsetChanged can fire when the horizontal
        /// offset has not changed.
        /// </summary>
        void centerContentPresenter_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            if (centerContentPresenter != null)
            {
                if (topContentPresenter != null)
                    topContentPresenter.ScrollToHorizontalOffset(centerContentPresenter.HorizontalOffset);
                if (leftContentPresenter != null)
                    leftContentPresenter.ScrollToVerticalOffset(centerContentPresenter.VerticalOffset);
                if (HorizontalOffsetChanged != null)
                    HorizontalOffsetChanged(this, null);
            }
        }

        #region Dependency Property Accessors

        public object CenterContent
        {
            get { return GetValue(CenterContentProperty); }
            set { SetValue(CenterContentProperty, value); }
        }

        public event EventHandler HorizontalOffsetChanged;

        static void CenterContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TimelineScrollViewer;
            // Before the template is applied the presenter is null, and the value waits in the
            // property until OnApplyTemplate picks it up.
            if (control.centerContentPresenter != null)
                control.centerContentPresenter.Content = e.NewValue;
        }

        public object LeftContent
        {
            get { return GetValue(LeftContentProperty); }
            set { SetValue(LeftContentProperty, value); }
        }

        static void LeftContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TimelineScrollViewer;
            if (control.leftContentPresenter != null)
                control.leftContentPresenter.Content = e.NewValue;
        }

        public object TopContent
        {
            get { return GetValue(TopContentProperty); }
            set { SetValue(TopContentProperty, value); }
        }

        static void TopContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TimelineScrollViewer;
            if (control.topContentPresenter != null)
                control.topContentPresenter.Content = e.NewValue;
        }

        #endregion
        /// <summary>
        /// Reads and writes the centre viewer's offset; before the template, reads give 0 and
        /// writes are dropped. The headers then follow through ScrollChanged.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                if (centerContentPresenter == null)
                    return 0;
                return centerContentPresenter.HorizontalOffset;
            }
            set
            {
                if (centerContentPresenter != null)
                    centerContentPresenter.ScrollToHorizontalOffset(value);
            }
        }
    }
}
