/*
 * Wraps one dependency property on one object. It listens for value changes through a
 * DependencyPropertyDescriptor and runs every registered handler when the value changes. Changes
 * made through Set are the exception: no handlers run for them. Dispose detaches the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;

namespace ICanAnimate2.View2
{
	public class UIValue : IDisposable, IUIValue
	{
		public UIValue(DependencyObject dependencyObject, DependencyProperty property)
		{
			this.dependencyObject = dependencyObject;
			this.property = property;
			changedHandler = (s, e) => {
				if (!suspendNotification) {
					foreach (Action handler in userChangeHandlers) {
						handler();
					}
				}
			};

			dpd = DependencyPropertyDescriptor.FromProperty(property, dependencyObject.GetType());
			// If no descriptor is found for the property on that type, no change handlers will
			// ever run.
			if (dpd != null) {
				dpd.AddValueChanged(dependencyObject, changedHandler);
			}
		}

		public void Dispose()
		{
			if (!disposed)
			{
				// The flag makes a second Dispose a no-op.
				disposed = true;
				if (dpd != null) {
					dpd.RemoveValueChanged(dependencyObject, changedHandler);
				}
			}
		}

		DependencyObject dependencyObject;
		DependencyProperty property;
		DependencyPropertyDescriptor dpd;
		EventHandler changedHandler;

		List<Action> userChangeHandlers = new List<Action>();
		public IDisposable OnUserChange(Action action)
		{
			// The same action can be registered more than once. Each returned disposable removes a
			// single matching entry.
			userChangeHandlers.Add(action);
			return new DelegateDisposable(() => {
				if (userChangeHandlers.Contains(action)) {
					userChangeHandlers.Remove(action);
				}
			});
		}

		bool suspendNotification = false;
		/// <summary>
		/// Change the dependency object property without sending out change notifications
		/// </summary>
		public void Set(object value)
		{
			// This works because WPF raises value-changed callbacks synchronously inside SetValue,
			// while the flag is still set.
			suspendNotification = true;
			dependencyObject.SetValue(property, value);
			suspendNotification = false;
		}

		bool disposed = false;
	}
}
