/*
 * Filters a key-event stream to presses matching any given combination, reading the live modifier
 * state from Keyboard, and marks matches handled. A bare Key converts implicitly to a combination
 * with no modifiers.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;

namespace ICanAnimate2.ViewModel
{
	public class KeyCombo
	{
		public Key Key { get; private set; }
		public ModifierKeys Modifiers { get; private set; }
		
		public KeyCombo(Key key, ModifierKeys modifiers)
		{
			Key = key;
			Modifiers = modifiers;
		}

		public static implicit operator KeyCombo(Key key)
		{
			return new KeyCombo(key, ModifierKeys.None);
		}
	}

	public static class KeyBindingExtensions
	{
		public static IObservable<KeyEventArgs> KeyBinding(this IObservable<KeyEventArgs> source, params KeyCombo[] keys)
		{
			return source
				.Where(x => keys.Any(combo => x.Key == combo.Key && Keyboard.Modifiers == combo.Modifiers))
				.Do(x => x.Handled = true);
		}
	}
}
