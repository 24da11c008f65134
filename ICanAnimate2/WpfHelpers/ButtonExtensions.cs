/*
 * Extension methods giving a Button or MenuItem a click handler tied to a lifetime token,
 * forwarding to WpfEventObserver.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ICanAnimate2.WpfHelpers
{
	public static class WpfButtonExtensions
	{
		public static void WhenClicked(this Button button, CancellationToken lifetime, Action handler)
		{
			WpfEventObserver.ButtonClick(lifetime, button, handler);
		}
	}

	public static class WpfMenuItemExtensions
	{
		public static void WhenClicked(this MenuItem menuItem, CancellationToken lifetime, Action handler)
		{
			WpfEventObserver.MenuItemClick(lifetime, menuItem, handler);
		}
	}
}
