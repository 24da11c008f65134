/*
 * Opens the debug console on Ctrl+F8 in the main window, allowing at most one console at a time,
 * owned by the main window and bound to the shared console model.
 */
using ICanAnimate2.WpfHelpers;
using System.Threading;
using System.Windows.Input;

namespace ICanAnimate2.DebugConsole
{
    public static class DebugConsoleController
    {
        public static void Build(CancellationToken lifetime, View.MainWindow window, DebugConsoleModel debugConsoleModel)
        {
            DebugConsole debugConsoleView = null;
            window.KeyDown +=
                (s, eventArgs) =>
                {
                    // Any modifier set that includes Ctrl passes this test, so Ctrl+Shift+F8 also
                    // opens the console.
                    if(eventArgs.Key == Key.F8
                        && (Keyboard.Modifiers & ModifierKeys.Control) != 0
                        && debugConsoleView == null)
                    {
                        debugConsoleView = new DebugConsole();
                        debugConsoleView.Owner = window;
                        debugConsoleView.SetModel(debugConsoleModel);
                        debugConsoleView.Closed += (closedS, closedE) =>
                            {
                                // Clearing the reference lets the next Ctrl+F8 open a new console.
                                debugConsoleView = null;
                            };
                        debugConsoleView.Show();
                    }
                };
        }
    }
}
