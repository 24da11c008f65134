/*
 * Event-to-command behaviour: runs an ICommand each time a routed event of an element is raised,
 * handing it an EventParameters {Sender = the element, EventArgs = the event's arguments}.
 *
 *   <Grid>
 *     <b:EventCommands.Commands>
 *       <b:EventCommand Event="MouseLeftButtonDown" Command="{Binding MouseLeftButtonDown}" />
 *       <b:EventCommand Event="KeyDown" Command="{Binding KeyDown}" />
 *     </b:EventCommands.Commands>
 *   </Grid>
 *
 * The entries are Freezables held in a collection set on the element, so their bindings see the
 * element's DataContext.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MvvmLib.Behaviours
{
    public class EventCommand : Freezable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(EventCommand));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Name of a routed event of the element, e.g. "MouseMove" or "TextInput".
        /// </summary>
        public string Event { get; set; }

        internal void Attach(UIElement element)
        {
            RoutedEvent routedEvent = null;
            for (var type = element.GetType(); routedEvent == null && type != null; type = type.BaseType)
            {
                routedEvent = (EventManager.GetRoutedEventsForOwner(type) ?? new RoutedEvent[0])
                    .FirstOrDefault(x => x.Name == Event);
            }
            if (routedEvent == null)
            {
                throw new System.ArgumentException("No routed event " + Event + " on " + element.GetType().Name);
            }
            element.AddHandler(routedEvent, new RoutedEventHandler((sender, args) =>
            {
                var parameter = new EventParameters(element, args);
                var command = Command;
                if (command != null && command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }));
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventCommand();
        }
    }

    public class EventCommandCollection : FreezableCollection<EventCommand>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new EventCommandCollection();
        }
    }

    public static class EventCommands
    {
        public static readonly DependencyProperty CommandsProperty =
            DependencyProperty.RegisterAttached("Commands", typeof(EventCommandCollection), typeof(EventCommands),
            new PropertyMetadata(null, OnCommandsChanged));

        /// <summary>
        /// Creates the element's collection on first use, so XAML can list entries directly.
        /// </summary>
        public static EventCommandCollection GetCommands(UIElement element)
        {
            var commands = (EventCommandCollection)element.GetValue(CommandsProperty);
            if (commands == null)
            {
                commands = new EventCommandCollection();
                element.SetValue(CommandsProperty, commands);
            }
            return commands;
        }

        public static void SetCommands(UIElement element, EventCommandCollection value)
        {
            element.SetValue(CommandsProperty, value);
        }

        static void OnCommandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            var commands = (EventCommandCollection)e.NewValue;
            if (commands == null)
            {
                return;
            }
            foreach (var command in commands)
            {
                command.Attach(element);
            }
            ((INotifyCollectionChanged)commands).CollectionChanged += (sender, args) =>
            {
                if (args.NewItems != null)
                {
                    foreach (EventCommand command in args.NewItems)
                    {
                        command.Attach(element);
                    }
                }
            };
        }
    }
}
