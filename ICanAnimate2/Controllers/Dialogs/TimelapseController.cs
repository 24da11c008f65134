/*
 * Runs timelapse capture. A DispatcherTimer captures one frame into the given clip on each tick.
 * The interval text is parsed as it is typed, but the units and interval are applied only when
 * Start is pressed. The timer stops on Stop, on close, or when lifetime is cancelled.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ICanAnimate2.Controllers.Dialogs
{
    /// <summary>
    /// The member order matches the units combo, whose SelectedIndex is cast straight to this type.
    /// </summary>
    public enum TimeUnits
    {
        Seconds,
        Minutes
    }

    public static class TimelapseController
    {
        private const TimeUnits DefaultTimeUnits = TimeUnits.Seconds;
        private const double DefaultTimeValue = 30;

        public static void Build(CancellationToken lifetime, ICanAnimate2.View3.Dialogs.TimelapseView view, ApplicationModel appModel, AppCommands commands, Project project, Clip clip)
        {
            var captureTimer = new DispatcherTimer();
            captureTimer.Tick += (s, e) => commands.CaptureFrames(project, clip, 1);
            // Stopping on cancellation keeps frames from being captured after the dialog's
            // lifetime ends.
            lifetime.Register(captureTimer.Stop);

            double timeValue = DefaultTimeValue;
            view.timeValue.Text = timeValue.ToString();
            view.timeUnits.SelectedIndex = (int)DefaultTimeUnits;

            Action refreshButtons = () =>
                {
                    view.startButton.IsEnabled = !captureTimer.IsEnabled;
                    view.stopButton.IsEnabled = captureTimer.IsEnabled;
                };
            refreshButtons();

            view.closeButton.WhenClicked(lifetime, () => { captureTimer.Stop(); appModel.ScreenState.ShowDialog(ModalDialog.None, null); });

            BindingListener.WhenChanged(lifetime, view.timeValue, TextBox.TextProperty, (string value) =>
            {
                double d;
                // Unparsable text is ignored and the last valid number stays; typing "1x" keeps
                // the previous value.
                if (double.TryParse(value, out d))
                {
                    timeValue = d;
                }
            });

            view.startButton.WhenClicked(lifetime, () => 
            {
                // With no unit selected, SelectedIndex is -1, which falls through to the exception
                // below.
                TimeUnits units = (TimeUnits)view.timeUnits.SelectedIndex;

                // For example, the default 30 in Seconds captures every 30 s, and 2 in Minutes
                // captures every 120 s.
                if (units == TimeUnits.Seconds)
                {
                    captureTimer.Interval = TimeSpan.FromSeconds(timeValue);
                }
                else if (units == TimeUnits.Minutes)
                {
                    captureTimer.Interval = TimeSpan.FromMinutes(timeValue);
                }
                else
                {
                    throw new InvalidOperationException("Unknown time unit: " + units.ToString());
                }

                captureTimer.Start();
                refreshButtons();
            });

            view.stopButton.WhenClicked(lifetime, () => { captureTimer.Stop(); refreshButtons(); });
        }
    }
}
