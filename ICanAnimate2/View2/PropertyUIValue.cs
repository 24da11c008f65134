/*
 * Wraps a property of any object, found by name through reflection, together with its change
 * event, also named by string. Handlers registered with OnUserChange run when that event fires,
 * except while Set is writing the property, so only changes made elsewhere reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ICanAnimate2.View2
{
    public class PropertyUIValue : IDisposable, IUIValue
    {
        bool suspendNotification = false;
        bool disposed = false;
        IDisposable eventSubscription;
        System.Reflection.PropertyInfo propertyInfo;
        object target;

        List<Action> userChangeHandlers = new List<Action>();

        public PropertyUIValue(object target, string propertyName, string changedEventName)
        {
            this.target = target;
            this.propertyInfo = target.GetType().GetProperty(propertyName);
            this.eventSubscription = Observable.FromEventPattern(target, changedEventName)
										.Where(x => !suspendNotification)
										.Subscribe(x =>
			{
				foreach (var action in userChangeHandlers)
					action();
			});
		}

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                if (eventSubscription != null)
                {
                    eventSubscription.Dispose();
                    eventSubscription = null;
                }
            }
        }

        public IDisposable OnUserChange(Action action)
        {
            userChangeHandlers.Add(action);
            // Disposing the returned object removes this handler; disposing it twice does no harm.
            return new DelegateDisposable(() =>
            {
                if (userChangeHandlers.Contains(action))
                    userChangeHandlers.Remove(action);
            });
        }

        public void Set(object value)
        {
            // The flag filters only events raised synchronously inside the setter; a change event
            // raised later still reaches the handlers.
            suspendNotification = true;
            try
            {
                this.propertyInfo.SetValue(target, value, null);
            }
            finally
            {
                suspendNotification = false;
            }
        }
    }
}
