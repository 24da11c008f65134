/*
 * Hosts the whole timeline: it takes its ruler, track list, playhead arrow and scroll viewer from
 * its template and keeps them in step with PixelsPerSecond, FramesPerSecond and ThumbPosition. A
 * time maps to x = PixelsPerSecond × seconds, and the same rule runs backwards when a click or an
 * arrow drag sets the position. Property callbacks call the Refresh methods, which do nothing
 * until OnApplyTemplate has filled the part fields, so OnApplyTemplate refreshes once at its end.
 * Mouse handling keeps two separate sets of state, one for the arrow drag and one for clicks on
 * the ruler and tracks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace TimelineLib
{
    public class TimelineControl : Control
    {
        const double DefaultPixelsPerSecond = 500;
        const double DefaultFramesPerSecond = 12;
        /// <summary>
        /// Within this many pixels of either edge of the centre viewport, each drag-over event
        /// scrolls by DragScrollAmount.
        /// </summary>
        const double DragScrollWindow = 40;
        const double DragScrollAmount = 30;

        private TimelineTickControl tickControl;
        /// <summary>
        /// Second ruler, drawn without labels; both rulers get the same scale and width.
        /// </summary>
        private TimelineTickControl tickControl2;
        private Grid thumbContainer;
        PositionThumb thumb;

        private ItemsControl tracksItemsControl;

        private FrameworkElement thumbArrow;


        TimelineScrollViewer timelineScrollViewer;

        #region Dependency Properties

        /// <summary>
        /// Two-way by default, so a bound source is written back when a click or drag moves the
        /// playhead.
        /// </summary>
        public static readonly DependencyProperty ThumbPositionProperty = DependencyProperty.Register(
            "ThumbPosition",
            typeof(TimeSpan),
            typeof(TimelineControl),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ThumbPositionChanged))
        );
        public static readonly DependencyProperty PixelsPerSecondProperty = DependencyProperty.Register(
            "PixelsPerSecond",
            typeof(double),
            typeof(TimelineControl),
            new FrameworkPropertyMetadata(DefaultPixelsPerSecond, new PropertyChangedCallback(PixelsPerSecondChanged))
        );
        public static readonly DependencyProperty FramesPerSecondProperty = DependencyProperty.Register(
            "FramesPerSecond",
            typeof(double),
            typeof(TimelineControl),
            new FrameworkPropertyMetadata(DefaultFramesPerSecond, new PropertyChangedCallback(FramesPerSecondChanged))
        );
        /// <summary>
        /// The metadata default is a single collection shared by every instance; the constructor
        /// replaces it for each control.
        /// </summary>
        public static readonly DependencyProperty TracksProperty = DependencyProperty.Register(
            "Tracks",
            typeof(IList<object>),
            typeof(TimelineControl),
            new FrameworkPropertyMetadata(new ObservableCollection<object>(), new PropertyChangedCallback(TracksChanged))
        );
        public static readonly DependencyProperty TrackThumbsProperty = DependencyProperty.Register(
            "TrackThumbs",
            typeof(IList<object>),
            typeof(TimelineControl),
            new FrameworkPropertyMetadata(new ObservableCollection<object>())
        );

        #endregion

        static TimelineControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineControl), new FrameworkPropertyMetadata(typeof(TimelineControl)));
        }

        public TimelineControl()
        {
            // Each control gets its own collections here, so items added to one control's Tracks
            // or TrackThumbs never show up in another's.
            SetValue(TracksProperty, new ObservableCollection<object>());
            SetValue(TrackThumbsProperty, new ObservableCollection<object>());

            Width = double.NaN;
            Height = Double.NaN;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }

        /// <summary>
        /// Reads 0 and ignores writes until the template has supplied the scroll viewer.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                if (timelineScrollViewer == null)
                    return 0;
                return timelineScrollViewer.HorizontalOffset;
            }
            set
            {
                if (timelineScrollViewer != null)
                    timelineScrollViewer.HorizontalOffset = value;
            }
        }

        /// <summary>
        /// Raised with null event args whenever the inner scroll viewer reports a scroll change.
        /// </summary>
        public event EventHandler HorizontalOffsetChanged;

        List<ListBox> selectors = new List<ListBox>();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            tickControl = GetTemplateChild("PART_TickControl") as TimelineTickControl;
            tickControl2 = GetTemplateChild("PART_TickControl2") as TimelineTickControl;
            thumbContainer = GetTemplateChild("PART_ThumbContainer") as Grid;
            tracksItemsControl = GetTemplateChild("PART_TracksItemsControl") as ItemsControl;
            thumbArrow = GetTemplateChild("PART_ThumbArrow") as FrameworkElement;
            // Every part is optional: each one that is found is wired up below, and a missing one
            // just disables its feature.
            timelineScrollViewer = GetTemplateChild("PART_TimelineScrollViewer") as TimelineScrollViewer;

            if (timelineScrollViewer != null)
            {
                timelineScrollViewer.PreviewDragOver += new System.Windows.DragEventHandler(timelineScrollViewer_PreviewDragOver);
                timelineScrollViewer.HorizontalOffsetChanged += (s, e) =>
                {
                    if (HorizontalOffsetChanged != null)
                        HorizontalOffsetChanged(this, null);
                };
            }

            // A new thumb is created on every template application and added to the new container.
            thumb = new PositionThumb();

            if (thumbArrow != null)
            {
                thumbArrow.MouseDown += new System.Windows.Input.MouseButtonEventHandler(thumbArrow_MouseDown);
                thumbArrow.MouseMove += new System.Windows.Input.MouseEventHandler(thumbArrow_MouseMove);
                thumbArrow.MouseUp += new System.Windows.Input.MouseButtonEventHandler(thumbArrow_MouseUp);
            }

            if (thumbContainer != null)
                thumbContainer.Children.Add(thumb);

            if (tracksItemsControl != null)
            {
                tracksItemsControl.SizeChanged += new System.Windows.SizeChangedEventHandler(tracksItemsControl_SizeChanged);
                // The tracks and the upper ruler share the same press, move and release handlers;
                // positions are taken relative to whichever element raised the event.
                tracksItemsControl.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(content_PreviewMouseDown);
                tracksItemsControl.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(content_PreviewMouseMove);
                tracksItemsControl.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(content_PreviewMouseUp);
                // Bring-into-view requests from inside the tracks are marked handled here, so they
                // stop before reaching an enclosing scroll viewer, except when the target's type
                // is named LazyFrameList.
                tracksItemsControl.RequestBringIntoView += (s, e) =>
                {
                    if (e.TargetObject.GetType().Name != "LazyFrameList")
                        e.Handled = true;
                };
            }

            if (tickControl != null)
            {
                tickControl.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(content_PreviewMouseDown);
                tickControl.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(content_PreviewMouseMove);
                tickControl.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(content_PreviewMouseUp);
            }

            // Property values may have been set before the template existed, when the Refresh
            // calls had nothing to update, so they are pushed to the new parts now.
            RefreshTrackButtons();
            RefreshTickControl();
            RefreshThumb();
        }

        private void timelineScrollViewer_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Measured against the centre scroll viewer, so the scroll zones are its left and
            // right 40 pixels. Each DragOver event moves 30 pixels, so the speed depends on how
            // often those events arrive.
            Point pos = e.GetPosition(timelineScrollViewer.CenterScrollViewer);
            if (pos.X < DragScrollWindow)
                timelineScrollViewer.CenterScrollViewer.ScrollToHorizontalOffset(timelineScrollViewer.CenterScrollViewer.HorizontalOffset - DragScrollAmount);
            if (pos.X > timelineScrollViewer.CenterScrollViewer.ActualWidth - DragScrollWindow)
                timelineScrollViewer.CenterScrollViewer.ScrollToHorizontalOffset(timelineScrollViewer.CenterScrollViewer.HorizontalOffset + DragScrollAmount);
        }

        void thumbArrow_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isDraggingArrow)
            {
                thumbArrow.ReleaseMouseCapture();
                isDraggingArrow = false;
            }
        }

        /// <summary>
        /// State for dragging the playhead arrow, kept apart from the isDown and isDragging flags
        /// used for plain clicks.
        /// </summary>
        bool isDraggingArrow = false;
        Point arrowDragStartPos;
        void thumbArrow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isDraggingArrow)
            {
                // The arrow is measured against itself and moves with ThumbPosition, so after each
                // step the pointer sits near arrowDragStartPos again and deltaX is only the motion
                // since the last event; at 500 pixels per second a 50-pixel move adds 0.1 s.
                var pos = e.GetPosition(thumbArrow);
                double deltaX = pos.X - arrowDragStartPos.X;
                TimeSpan span = ThumbPosition + TimeSpan.FromSeconds(deltaX / PixelsPerSecond);
                // Positions are clamped at zero; there is no upper limit here.
                if (span < TimeSpan.Zero)
                    span = TimeSpan.Zero;
                ThumbPosition = span;

                // While the pointer is beyond the left or right edge of the visible track area,
                // each mouse move scrolls 5 pixels in that direction.
                Point centerPos = e.GetPosition(timelineScrollViewer.CenterScrollViewer);
                if (centerPos.X < 0)
                {
                    double scrollSpeed = -5;
                    timelineScrollViewer.CenterScrollViewer.ScrollToHorizontalOffset(timelineScrollViewer.CenterScrollViewer.HorizontalOffset + scrollSpeed);
                }
                else if (centerPos.X > timelineScrollViewer.CenterScrollViewer.ActualWidth)
                {
                    double scrollSpeed = 5;
                    timelineScrollViewer.CenterScrollViewer.ScrollToHorizontalOffset(timelineScrollViewer.CenterScrollViewer.HorizontalOffset + scrollSpeed);
                }
            }
        }

        void thumbArrow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            isDraggingArrow = true;
            arrowDragStartPos = e.GetPosition(thumbArrow);
            // Capturing the mouse keeps MouseMove and MouseUp coming to the arrow even after the
            // pointer leaves it.
            thumbArrow.CaptureMouse();
        }

        bool isDown = false;
        bool isDragging = false;
        Point startPoint;
        void content_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isDown)
            {
                // Only a press released without moving more than 10 pixels counts as a click, and
                // it jumps the playhead to the pointer: x = 250 at 500 pixels per second gives 0.5
                // s.
                if (!isDragging)
                {
                    double x = e.GetPosition((IInputElement)sender).X;
                    ThumbPosition = TimeSpan.FromSeconds((x / PixelsPerSecond));
                }
                isDown = false;
            }
        }

        void content_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isDown)
            {
                // The distance is measured in a straight line from the press point in sender
                // coordinates, so 10 pixels in any direction turns the press into a drag and
                // cancels the click.
                if ((e.GetPosition((IInputElement)sender) - startPoint).Length > 10)
                {
                    isDragging = true;
                }
            }
        }

        void content_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Preview events arrive before any child handles the press, so every press on the
            // ruler or tracks starts a possible click.
            isDragging = false;
            isDown = true;
            startPoint = e.GetPosition((IInputElement)sender);
        }

        void tracksItemsControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (tickControl != null)
            {
                // The ruler widths follow the track area, so ticks cover the same length as the
                // tracks and a given x maps to the same time in both.
                tickControl.Width = e.NewSize.Width;
            }
            if (tickControl2 != null)
            {
                tickControl2.Width = e.NewSize.Width;
            }
        }

        void RefreshTrackButtons()
        {
        }

        void RefreshThumb()
        {
            if (thumb != null)
            {
                TimeSpan span = ThumbPosition;

                double x = PixelsPerSecond * span.TotalSeconds;
                // The left margin puts the thumb's centre on x: at 500 pixels per second, 2 s
                // gives x = 1000 and, for the 8-pixel thumb, a margin of 996. Before the first
                // layout pass ActualWidth is 0, so the edge rather than the centre sits on x.
                thumb.Margin = new Thickness(x - thumb.ActualWidth / 2, 0, 0, 0);
                if (thumbArrow != null)
                    thumbArrow.Margin = new Thickness(x - thumbArrow.ActualWidth / 2, 0, 0, 0);
            }
        }

        void RefreshTickControl()
        {
            if (tickControl != null)
            {
                tickControl.PixelsPerSecond = PixelsPerSecond;
                tickControl.Fps = FramesPerSecond;
            }

            if (tickControl2 != null)
            {
                tickControl2.PixelsPerSecond = PixelsPerSecond;
                tickControl2.Fps = FramesPerSecond;
                // The second ruler draws ticks only, and without labels its lines start at the top
                // instead of leaving room for a label row.
                tickControl2.ShowLabels = false;
            }
        }

        #region Dependency Property Accessors

        public TimeSpan ThumbPosition
        {
            get { return (TimeSpan)GetValue(ThumbPositionProperty); }
            set { SetValue(ThumbPositionProperty, value); }
        }

        static void ThumbPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TimelineControl;
            control.RefreshThumb();
            if (control.thumb != null)
                control.thumb.BringIntoView();
            // Clearing isDown means a press still in progress no longer turns into a click when it
            // is released.
            control.isDown = false;
        }

        public double PixelsPerSecond
        {
            get { return (double)GetValue(PixelsPerSecondProperty); }
            set { SetValue(PixelsPerSecondProperty, value); }
        }

        static void PixelsPerSecondChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TimelineControl;
            control.RefreshThumb();
            control.RefreshTickControl();
        }

        public double FramesPerSecond
        {
            get { return (double)GetValue(FramesPerSecondProperty); }
            set { SetValue(FramesPerSecondProperty, value); }
        }

        static void FramesPerSecondChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TimelineControl;
            control.RefreshThumb();
            control.RefreshTickControl();
        }

        public IList<object> Tracks
        {
            get { return (IList<object>)GetValue(TracksProperty); }
            set { SetValue(TracksProperty, value); }
        }

        static void TracksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TimelineControl;
            control.selectors.Clear();
            control.RefreshTrackButtons();
        }

        public IList<object> TrackThumbs
        {
            get { return (IList<object>)GetValue(TrackThumbsProperty); }
            set { SetValue(TrackThumbsProperty, value); }
        }

        #endregion
    }
}
