/*
 * Hosts the debug console window: keyboard focus is kept on the command line and Escape closes the
 * window. Once SetModel is called, the window shows the model's output and sends each entered line
 * to the model as a command.
 */
using ICanAnimate2.Model;
using System;
using System.Windows;
using System.Windows.Input;

namespace ICanAnimate2.DebugConsole
{
    /// <summary>
    /// Interaction logic for DebugConsole.xaml
    /// </summary>
    public partial class DebugConsole : Window
    {
        public DebugConsole()
        {
            InitializeComponent();

            GotFocus +=
                (s, e) =>
                {
                    commandLine.Focus();
                };
            Loaded +=
                (s, e) =>
                {
                    commandLine.Focus();
                };

            PreviewKeyDown +=
                (s, e) =>
                {
                    if (e.Key == Key.Escape)
                    {
                        Close();
                    }
                };
        }

        public void SetModel(DebugConsoleModel model)
        {
            model.OutputText()
                .Subscribe(x =>
                    {
                        // Each emission is the whole accumulated log, so the text is replaced
                        // rather than appended to.
                        outputText.Text = x;

                        scrollViewer.ScrollToEnd();
                    });

            commandLine.KeyDown +=
                (s, e) =>
                {
                    if (e.Key == Key.Return)
                    {
                        // The key is marked handled before the command runs, so Return goes no
                        // further once it has been used to submit the line.
                        e.Handled = true;
                        model.IssueCommand(commandLine.Text);
                        commandLine.Text = "";
                    }
                };
        }
    }
}
