/*
 * Overlays the window with a dimmed backdrop that hosts one dialog in a ContentPresenter, the
 * control's single visual and logical child. Setting Content to non-null shows it and plays an
 * intro that fades in while shrinking from 1.2x to normal size. Setting it to null plays an outro
 * that fades out while growing to 1.6x, and clears the presenter only once that finishes, so the
 * dialog stays visible during the fade. Hit testing is on only while content is set, so the
 * backdrop then blocks clicks to whatever lies beneath.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MvvmLib.Animation;
using System.Windows.Media.Animation;

namespace ICanAnimate2.View
{
    public class ModalDialogHost : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ModalDialogHost),
            new FrameworkPropertyMetadata(null, ContentChangedCallback));

        /// <summary>
        /// Both the intro and the outro animations last 200 ms.
        /// </summary>
        private const double AnimationDurationMS = 200;
        private const double StartScale = 1.2;
        private const double EndScale = 1.6;
        private ContentPresenter presenter;
        public ModalDialogHost()
        {
            presenter = new ContentPresenter();
            // Starts invisible; the intro animation is what fades the host in.
            this.Opacity = 0;
            // Alpha 48 of 255 gives a light black tint over the content beneath.
            this.Background = new SolidColorBrush(Color.FromArgb(48, 0, 0, 0));
            this.Width = double.NaN;
            this.Height = double.NaN;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            presenter.HorizontalAlignment = HorizontalAlignment.Center;
            presenter.VerticalAlignment = VerticalAlignment.Center;
            // Adding the presenter as both a logical and a visual child lets it inherit resources
            // and DataContext. It also lets Control's default layout, which measures and arranges
            // the first visual child, size it.
            AddLogicalChild(presenter);
            AddVisualChild(presenter);
            // Starts centred at the origin; presenter_SizeChanged moves the centre so that scaling
            // happens around the dialog's middle.
            presenter.RenderTransform = new ScaleTransform(1, 1, 0, 0);
            presenter.SizeChanged += presenter_SizeChanged;
            // Don't capture events outside 
            this.IsHitTestVisible = false;
        }

        void presenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((ScaleTransform)presenter.RenderTransform).CenterX = e.NewSize.Width / 2;
            ((ScaleTransform)presenter.RenderTransform).CenterY = e.NewSize.Height / 2;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because there is exactly one child.
            return presenter;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Background
            drawingContext.DrawRectangle(
                Background,
                null,
                new Rect(0, 0, ActualWidth, ActualHeight));
        }

        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        static void ContentChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ModalDialogHost host = d as ModalDialogHost;
            // Replacing one non-null Content with another swaps the presenter content immediately
            // and replays the intro.
            if (e.NewValue != null)
            {
                host.presenter.Content = e.NewValue;
                BuildIntroAnimation(host).Begin(host);
            }
            else
            {
                // The presenter keeps its old content here; the outro's Completed handler clears
                // it.
                BuildOutroAnimation(host).Begin(host);
            }
            // Prevent user interaction while the modal dialog is active
            host.IsHitTestVisible = e.NewValue != null;
        }
        static Storyboard BuildIntroAnimation(ModalDialogHost view)
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(AnimationDurationMS));
            var animation = new Storyboard();
            AnimationHelper.MakeDoubleAnimation(0, 1, duration, view, "Opacity", animation);
            AnimationHelper.MakeDoubleAnimation(StartScale, 1, duration, view.presenter, "RenderTransform.ScaleX", animation);
            AnimationHelper.MakeDoubleAnimation(StartScale, 1, duration, view.presenter, "RenderTransform.ScaleY", animation);
            return animation;
        }
        static Storyboard BuildOutroAnimation(ModalDialogHost view)
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(AnimationDurationMS));
            var animation = new Storyboard();
            AnimationHelper.MakeDoubleAnimation(1, 0, duration, view, "Opacity", animation);
            AnimationHelper.MakeDoubleAnimation(1, EndScale, duration, view.presenter, "RenderTransform.ScaleX", animation);
            AnimationHelper.MakeDoubleAnimation(1, EndScale, duration, view.presenter, "RenderTransform.ScaleY", animation);
            animation.Completed += (sender, args) =>
            {
                view.presenter.Content = null;
            };
            return animation;
        }
    }
}
