/*
 * Hands a double-taking handler and a lifetime token to BindingListener to watch the slider's
 * RangeBase.ValueProperty.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ICanAnimate2.WpfHelpers
{
	public static class SliderExtensions
	{
		public static void WhenValueChanged(this Slider slider, CancellationToken lifetime, Action<double> valueChanged)
		{
			BindingListener.WhenChanged(lifetime, slider, RangeBase.ValueProperty, valueChanged);
		}
	}
}
