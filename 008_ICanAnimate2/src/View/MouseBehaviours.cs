using System.Windows;
using System.Windows.Controls;
using MvvmLib.Behaviours;

namespace ICanAnimate2.View
{
    /// <summary>
    /// Attached behaviour: the element captures the mouse on press so a drag keeps receiving input
    /// outside its bounds. On release the capture is dropped and focus moves to the element.
    /// </summary>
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

            if (fe == null)
                return;

            // Handlers are attached on every change to any bool value, including false.
            if (!(e.NewValue is bool))
                return;

            fe.MouseDown += (s, args) => fe.CaptureMouse();
            fe.MouseUp += (s, args) =>
            {
                fe.ReleaseMouseCapture();
                fe.Focus();
            };
        }
    }
}
