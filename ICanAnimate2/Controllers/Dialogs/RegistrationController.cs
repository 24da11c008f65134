/*
 * Builds the registration dialog. It shows trial, expired or registered status, and enables
 * Register only for a key that parses and is valid for one of the SKU's key GUIDs. Registering
 * launches a separate executable with elevation; when that process exits, its log file is read on
 * the UI thread and ShowResult swaps the prompt area for the message area. The message OK button
 * then closes the dialog if the stored key now counts as registered, or returns to the prompt. The
 * error-report button is revealed only after a failure.
 */
using ICanAnimate2.Errors;
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using XamlTranslate;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class RegistrationController
    {
        public static void Build(CancellationToken lifetime, RegistrationView view, ApplicationModel model, AppCommands commands)
        {
            RegistrationState state = GetRegistrationState(model.RegistrationConfig);

            //The label and explanation will initially be in "prompt" mode
            if (state == RegistrationState.InTrial)
            {
                int trialTimeLeftDays = RegistrationStatus.TrialDaysLeft(model.RegistrationConfig);
                view.trialTimeText.Text = string.Format(ApplicationConstants.SkuSettings.ApplicationTitle + " " + TranslationManager.TranslateString("RegistrationInTrial"), trialTimeLeftDays);
                view.trialExplanation.Text = TranslationManager.TranslateString("RegistrationTrialExplanation");
            }
            else if (state == RegistrationState.TrialExpired)
            {
                view.trialTimeText.Text = TranslationManager.TranslateString("RegistrationTrialExpired");
            }
            else
            {
                view.trialTimeText.Text = TranslationManager.TranslateString("RegistrationAlreadyRegistered");
            }

            // Once the trial has expired, the close button is disabled, so the dialog cannot be
            // dismissed that way.
            view.registrationCloseButton.IsEnabled = state != RegistrationState.TrialExpired;
            view.registrationCloseButton.WhenClicked(lifetime, () => model.ScreenState.ShowDialog(ModalDialog.None, null));

            view.messageOkButton.WhenClicked(lifetime, () =>
            {
                // The state is read again here because a successful registration stores a new key
                // in ShowResult.
                if (GetRegistrationState(model.RegistrationConfig) == RegistrationState.Registered)
                {
                    model.ScreenState.ShowDialog(ModalDialog.None, null);
                    return;
                }

                view.promptArea.Visibility = Visibility.Visible;
                view.messageArea.Visibility = Visibility.Hidden;
            });

            view.registerButton.WhenClicked(lifetime, () => RegisterProduct(view, model));

            BindingListener.TrackValue(lifetime, view.keyText, TextBox.TextProperty, (string keyText) =>
            {
                ProductKey key;
                if (!ProductKey.TryParse(keyText, out key))
                {
                    view.registerButton.IsEnabled = false;
                    return;
                }

                // The key must be valid for at least one of the SKU's GUIDs; if that list is
                // empty, Register stays disabled.
                view.registerButton.IsEnabled = ApplicationConstants.SkuSettings.RegistrationKeyGuids.Any(x => key.IsValid(x));
            });

            view.reportErrorButton.Visibility = Visibility.Collapsed;
            view.reportErrorButton.Content = TranslationManager.TranslateString("RegistrationReportError");
            view.reportErrorButton.WhenClicked(lifetime, () =>
            {
                ErrorReporting.SendLog();
                view.reportErrorButton.IsEnabled = false;
                view.reportErrorButton.Content = TranslationManager.TranslateString("RegistrationReportSent");
            });
        }

        /// <summary>
        /// The state is derived from the configuration together with the key currently stored in
        /// it.
        /// </summary>
        private static RegistrationState GetRegistrationState(RegistrationAppConfig regConfig)
        {
            ProductKey key = regConfig.CurrentProductKey.Current;
            return RegistrationStatus.GetState(regConfig, key);
        }

        /// <summary>
        /// Runs the registration executable with three quoted arguments: the local registration
        /// file, the key with quotes and backslashes stripped so it cannot break the quoting, and a
        /// temporary log path. The verb "runas" with shell execute asks Windows to elevate the
        /// process.
        /// </summary>
        static void RegisterProduct(RegistrationView view, ApplicationModel appModel)
        {
            Process proc = new Process();
            string logFile = System.IO.Path.GetTempFileName();
            string validationKey = view.keyText.Text;
            // The dispatcher is captured on the calling UI thread because Exited is raised on
            // another thread.
            var uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            proc.StartInfo.FileName = ApplicationConstants.RegisterProductExe;
            proc.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\"", ApplicationConstants.SkuSettings.LocalRegistrationFile, (validationKey ?? "").Replace("\"", "").Replace("\\", ""), logFile);
            proc.StartInfo.Verb = "runas";
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.EnableRaisingEvents = true;
            proc.Exited += (s, e) =>
            {
                // The result is read and shown on the UI thread from the log file that the
                // executable wrote.
                uiDispatcher.Invoke(new Action(() =>
                {
                    StreamReader sr = new StreamReader(logFile);
                    string logText = sr.ReadToEnd();
                    sr.Close();

                    ShowResult(proc.ExitCode == 0, logText, view, appModel);
                }), System.Windows.Threading.DispatcherPriority.Render);
            };

            try
            {
                proc.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                //User must have cancelled granting permission to spawn the registration exe,
                //or the registration exe cannot launch.
                ShowResult(false, TranslationManager.TranslateString("RegistrationPermissionError") + "\n" + ex.ToString(), view, appModel);
            }
        }

        /// <summary>
        /// On success, the key text is parsed again and stored, which makes the next state check
        /// report Registered. On failure, the error is logged and the report button appears. Both
        /// paths end by showing the message area.
        /// </summary>
        static void ShowResult(bool success, string logText, RegistrationView view, ApplicationModel model)
        {
            if (success)
            {
                ViewLogger.Logger.LogInfo(logText);
                view.messageText.Text = TranslationManager.TranslateString("RegistrationSuccess");

                ProductKey key;
                if (ProductKey.TryParse(view.keyText.Text, out key))
                {
                    model.RegistrationConfig.CurrentProductKey.Current = key;
                }
            }
            else
            {
                ViewLogger.Logger.LogError("Error registering product: " + logText);
                view.reportErrorButton.Visibility = Visibility.Visible;
                view.messageText.Text = TranslationManager.TranslateString("RegistrationError");
            }

            view.promptArea.Visibility = Visibility.Hidden;
            view.messageArea.Visibility = Visibility.Visible;
        }
    }
}
