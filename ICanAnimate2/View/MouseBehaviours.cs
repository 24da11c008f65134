/*
 * Provides an attached CaptureWhileDragging property. When true, the element captures the mouse on
 * any button press, so it keeps receiving mouse events while the pointer is dragged outside it. On
 * button release it releases the capture and takes keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmLib.Behaviours;

namespace ICanAnimate2.View
{
    public static class MouseBehaviours
    {
        // CaptureWhileDragging

        public static readonly DependencyProperty CaptureWhileDraggingProperty =
          DependencyProperty.RegisterAttached(
            "CaptureWhileDragging",
            typeof(bool),
            typeof(MouseBehaviours),
            new UIPropertyMetadata(false, OnCaptureWhileDraggingChanged));

        public static bool GetCaptureWhileDragging(FrameworkElement element)
        {
            return (bool)element.GetValue(CaptureWhileDraggingProperty);
        }

        public static void SetCaptureWhileDragging(FrameworkElement element, bool value)
        {
            element.SetValue(CaptureWhileDraggingProperty, value);
        }

        static void OnCaptureWhileDraggingChanged(
          DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = depObj as FrameworkElement;

            // Only FrameworkElements are handled; on any other object the property value is stored
            // but has no effect.
            if (fe == null)
                return;

            // True attaches the handlers and false detaches them; the callback runs only when the
            // value changes, so they are attached at most once.
            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
            {
                fe.MouseDown += CaptureOnMouseDown;
                fe.MouseUp += ReleaseOnMouseUp;
            }
            else
            {
                fe.MouseDown -= CaptureOnMouseDown;
                fe.MouseUp -= ReleaseOnMouseUp;
            }
        }

        static void CaptureOnMouseDown(object sender, MouseButtonEventArgs args)
        {
            ((FrameworkElement)sender).CaptureMouse();
        }

        static void ReleaseOnMouseUp(object sender, MouseButtonEventArgs args)
        {
            var fe = (FrameworkElement)sender;
            fe.ReleaseMouseCapture();
            // Focus takes effect only if the element is focusable.
            fe.Focus();
        }
    }
}
