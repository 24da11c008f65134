/*
 * Wraps common WPF control events as handlers tied to a CancellationToken lifetime, each through
 * EventObserver.Listen with add and remove delegates for its event. Every method throws
 * ArgumentNullException for a null handler before subscribing. The click, focus, selection and
 * mouse button methods drop the event arguments and call a parameterless action; MouseDoubleClick
 * and KeyDown pass the arguments through.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace ICanAnimate2.WpfHelpers
{
	public static class WpfEventObserver
	{
		public static void ButtonClick(CancellationToken lifetime, Button button, Action onClick)
		{
			// Checked here so a null fails at the call rather than later when the event fires.
			if (onClick == null) throw new ArgumentNullException("onClick");

			// The type arguments name the event's delegate and argument types; the two lambdas
			// give Listen the way to attach and detach the handler on this button.
			EventObserver.Listen<RoutedEventHandler, RoutedEventArgs>(
				lifetime,
				h => button.Click += h,
				h => button.Click -= h,
				args => onClick());
		}

		public static void MenuItemClick(CancellationToken lifetime, MenuItem menuItem, Action onClick)
		{
			if (onClick == null) throw new ArgumentNullException("onClick");

			EventObserver.Listen<RoutedEventHandler, RoutedEventArgs>(
				lifetime,
				h => menuItem.Click += h,
				h => menuItem.Click -= h,
				args => onClick());
		}

		public static void LostFocus(CancellationToken lifetime, FrameworkElement element, Action handler)
		{
			if (handler == null) throw new ArgumentNullException("handler");

			EventObserver.Listen<RoutedEventHandler, RoutedEventArgs>(
				lifetime,
				h => element.LostFocus += h,
				h => element.LostFocus -= h,
				args => handler());
		}

		/// <summary>
		/// Fires for any selection change; which items were added or removed is not passed on.
		/// </summary>
		public static void SelectionChanged(CancellationToken lifetime, Selector selector, Action handler)
		{
			if (handler == null) throw new ArgumentNullException("handler");

			EventObserver.Listen<SelectionChangedEventHandler, SelectionChangedEventArgs>(
				lifetime,
				h => selector.SelectionChanged += h,
				h => selector.SelectionChanged -= h,
				args => handler());
		}

		public static void MouseLeftButtonDown(CancellationToken lifetime, FrameworkElement element, Action handler)
		{
			if (handler == null) throw new ArgumentNullException("handler");

			EventObserver.Listen<MouseButtonEventHandler, MouseButtonEventArgs>(
				lifetime,
				h => element.MouseLeftButtonDown += h,
				h => element.MouseLeftButtonDown -= h,
				args => handler());
		}

		public static void MouseLeftButtonUp(CancellationToken lifetime, FrameworkElement element, Action handler)
		{
			if (handler == null) throw new ArgumentNullException("handler");

			EventObserver.Listen<MouseButtonEventHandler, MouseButtonEventArgs>(
				lifetime,
				h => element.MouseLeftButtonUp += h,
				h => element.MouseLeftButtonUp -= h,
				args => handler());
		}

		/// <summary>
		/// MouseDoubleClick is declared on Control, hence the parameter type; an
		/// Action&lt;MouseEventArgs&gt; accepts the MouseButtonEventArgs it receives because they
		/// derive from MouseEventArgs.
		/// </summary>
		public static void MouseDoubleClick(CancellationToken lifetime, Control control, Action<MouseEventArgs> handler)
		{
			if (handler == null) throw new ArgumentNullException("handler");

			EventObserver.Listen<MouseButtonEventHandler, MouseButtonEventArgs>(
				lifetime,
				h => control.MouseDoubleClick += h,
				h => control.MouseDoubleClick -= h,
				handler);
		}

		/// <summary>
		/// The arguments are passed through so the handler can read the key and set Handled, as
		/// KeyBinding does.
		/// </summary>
		public static void KeyDown(CancellationToken lifetime, FrameworkElement element, Action<KeyEventArgs> handler)
		{
			if (handler == null) throw new ArgumentNullException("handler");

			EventObserver.Listen<KeyEventHandler, KeyEventArgs>(
				lifetime,
				h => element.KeyDown += h,
				h => element.KeyDown -= h,
				handler);
		}
	}
}
