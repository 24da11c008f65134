using System;
using System.Windows;
using System.Windows.Input;

namespace ICanAnimate2.View
{
    /// <summary>
    /// Attached behaviour for an image that colours can be picked from. Each value of StartPicking
    /// starts a pick: the element takes the mouse, every move runs UpdatePickLocation with the
    /// pointer as a fraction (0 to just below 1) of the element's size, and a left click runs
    /// PickOk and ends the pick. StartPicking is subscribed while the element is loaded, since its
    /// subscription runs the view model's side effects.
    /// </summary>
    public static class ColorPicking
    {
        public static readonly DependencyProperty StartPickingProperty =
            DependencyProperty.RegisterAttached("StartPicking", typeof(IObservable<bool>), typeof(ColorPicking),
            new UIPropertyMetadata(null, (d, e) => Attach((FrameworkElement)d)));

        public static readonly DependencyProperty UpdatePickLocationProperty =
            DependencyProperty.RegisterAttached("UpdatePickLocation", typeof(ICommand), typeof(ColorPicking));

        public static readonly DependencyProperty PickOkProperty =
            DependencyProperty.RegisterAttached("PickOk", typeof(ICommand), typeof(ColorPicking));

        static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(PickState), typeof(ColorPicking));

        public static IObservable<bool> GetStartPicking(FrameworkElement element) { return (IObservable<bool>)element.GetValue(StartPickingProperty); }
        public static void SetStartPicking(FrameworkElement element, IObservable<bool> value) { element.SetValue(StartPickingProperty, value); }
        public static ICommand GetUpdatePickLocation(FrameworkElement element) { return (ICommand)element.GetValue(UpdatePickLocationProperty); }
        public static void SetUpdatePickLocation(FrameworkElement element, ICommand value) { element.SetValue(UpdatePickLocationProperty, value); }
        public static ICommand GetPickOk(FrameworkElement element) { return (ICommand)element.GetValue(PickOkProperty); }
        public static void SetPickOk(FrameworkElement element, ICommand value) { element.SetValue(PickOkProperty, value); }

        class PickState
        {
            public IDisposable Subscription;
            public bool Picking;
        }

        static void Attach(FrameworkElement element)
        {
            var state = (PickState)element.GetValue(StateProperty);
            if (state == null)
            {
                state = new PickState();
                element.SetValue(StateProperty, state);
                element.Loaded += (s, e) => Subscribe(element, state);
                element.Unloaded += (s, e) => Unsubscribe(state);
                element.PreviewMouseMove += (s, e) =>
                {
                    if (state.Picking) UpdateLocation(element, e);
                };
                element.PreviewMouseLeftButtonDown += (s, e) =>
                {
                    if (!state.Picking) return;
                    UpdateLocation(element, e);
                    state.Picking = false;
                    element.ReleaseMouseCapture();
                    Execute(GetPickOk(element), null);
                    e.Handled = true;
                };
                element.LostMouseCapture += (s, e) =>
                {
                    state.Picking = false;
                    element.Cursor = null;
                };
            }
            Unsubscribe(state);
            if (element.IsLoaded) Subscribe(element, state);
        }

        static void Subscribe(FrameworkElement element, PickState state)
        {
            var startPicking = GetStartPicking(element);
            if (state.Subscription != null || startPicking == null) return;
            state.Subscription = startPicking.Subscribe(x =>
            {
                state.Picking = element.CaptureMouse();
                element.Cursor = Cursors.Cross;
            });
        }

        static void Unsubscribe(PickState state)
        {
            if (state.Subscription != null)
            {
                state.Subscription.Dispose();
                state.Subscription = null;
            }
        }

        static void UpdateLocation(FrameworkElement element, MouseEventArgs e)
        {
            if (element.ActualWidth <= 0 || element.ActualHeight <= 0) return;
            var position = e.GetPosition(element);
            // Below 1, so the fraction times an image's size falls on one of its pixels.
            const double maxFraction = 0.999999;
            var fraction = new Point(
                Math.Max(0, Math.Min(maxFraction, position.X / element.ActualWidth)),
                Math.Max(0, Math.Min(maxFraction, position.Y / element.ActualHeight)));
            Execute(GetUpdatePickLocation(element), fraction);
        }

        static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}
