/*
 * Observes a WPF dependency property on one object until a cancellation token fires. WhenChanged
 * reports only later changes, TrackValue also reports the current value first, and TrackAsValue
 * keeps a Value<T> in step with the property.
 */
using ICanAnimate2.ReactiveModel;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace ICanAnimate2.WpfHelpers
{
    public static class BindingListener
    {
        public static void WhenChanged<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> onValueChanged)
        {
            Listen(lifetime, obj, property, onValueChanged);
        }

        public static void TrackValue<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> onValueChanged)
        {
            onValueChanged(GetPropertyValue<T>(obj, property));
            Listen(lifetime, obj, property, onValueChanged);
        }

        public static IValueRead<T> TrackAsValue<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property)
        {
            var result = new Value<T>(GetPropertyValue<T>(obj, property));
            TrackValue<T>(lifetime, obj, property, value => result.Current = value);
            return result;
        }

        private static T GetPropertyValue<T>(DependencyObject obj, DependencyProperty property)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, obj.GetType());
            // Throws when the property has no descriptor for this object's type, so a mismatched
            // property fails at once.
            if(descriptor == null) { throw new InvalidOperationException("Cannot get DependencyProperty " + property + " on object " + obj); }
            return (T)descriptor.GetValue(obj);
        }

        private static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> handler)
        {
            // Reads the value fresh on each change; the cast throws if T does not match the
            // property's type.
            EventHandler internalHandler = (s, e) => handler((T)obj.GetValue(property));
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, obj.GetType());

            // Without a descriptor, no handler is attached and no error is raised.
            if (descriptor != null)
            {
                descriptor.AddValueChanged(obj, internalHandler);
                // Cancelling the lifetime detaches the handler.
                lifetime.Register(() => descriptor.RemoveValueChanged(obj, internalHandler));
            }
        }
    }
}
