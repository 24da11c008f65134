/*
 * Reports a drag gesture on an element. The press position is remembered on left button down, and
 * any later move farther than the system minimum drag distance on either axis calls the callback.
 * This can repeat on every further move until the button is released. Dispose the returned object
 * to detach all three handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ICanAnimate2.View2
{
    public static class DetectDragStart
	{
		public static IDisposable Subscribe(FrameworkElement element, Action onDragStart)
		{
			Point _startPoint = new Point();
			bool isMouseDown = false;

			MouseEventHandler mouseMove = (s, e) =>
			{
				// Clears the pressed state when the button was released without this element
				// seeing the up event.
				if (Mouse.LeftButton != MouseButtonState.Pressed)
					isMouseDown = false;

				if (isMouseDown)
				{
					Point position = e.GetPosition(null);
					if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						onDragStart();
					}
				}
			};

			MouseButtonEventHandler mouseLeftButtonDown = (s, e) =>
			{
				_startPoint = e.GetPosition(null);
				isMouseDown = true;
			};

			MouseButtonEventHandler mouseLeftButtonUp = (s, e) =>
			{
				isMouseDown = false;
			};

			element.MouseMove += mouseMove;
			element.PreviewMouseLeftButtonDown += mouseLeftButtonDown;
			element.PreviewMouseLeftButtonUp += mouseLeftButtonUp;

			return new DelegateDisposable(() =>
			{
				element.MouseMove -= mouseMove;
				element.PreviewMouseLeftButtonDown -= mouseLeftButtonDown;
				element.PreviewMouseLeftButtonUp -= mouseLeftButtonUp;
			});
		}
	}
}
