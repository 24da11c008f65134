/*
 * Sets up the main window. It installs the content area, then starts the content and dialog
 * controllers. It registers handling for closing, global and editor key bindings, and a window
 * title that follows the current project and clip. It also plays a short sound each time a frame
 * is captured.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reactive.Linq;
using ICanAnimate2.Audio;
using ICanAnimate2.Model;
using ICanAnimate2.View;
using ICanAnimate2.View2;
using ICanAnimate2.View3;
using System.Threading;
using ICanAnimate2.WpfHelpers;
using ICanAnimate2.ViewControllers;

namespace ICanAnimate2.Controllers
{
    public class MainWindowController
    {
        MainWindow window;
        ApplicationModel appModel;
        AppCommands appCommands;
        AppQueries appQueries;
        CancellationToken lifetime;

        public MainWindowController(CancellationToken lifetime, MainWindow window, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            this.appModel = appModel;
            this.window = window;
            this.appCommands = commands;
            this.appQueries = queries;

            this.lifetime = lifetime;

            ICAKeyBindings bindings = new ICAKeyBindings(appModel, appCommands);
            MainWindowContent content = new MainWindowContent();

            window.mainContent.Content = content;

            mainContentController = new MainContentController(lifetime, content, appModel, appCommands, appQueries);
            dialogController = new DialogController(lifetime, appModel, content, commands);

            // These handlers read the fields set above, so they are registered after the
            // assignments.
            RegisterShutdownHandler();
            RegisterKeyBindings(bindings);
            RegisterWindowTitle(lifetime);

            var audioPlayer = new UIAudioPlayer();
            appModel.ScreenState.ViewModelMessaging.FrameCaptured.Subscribe(x =>
                {
                    audioPlayer.Play("/Audio/Clips/Capture.wav", TimeSpan.FromSeconds(0.4));
                });
        }

        void RegisterShutdownHandler()
        {
            EventLifetime.ListenWithDelegate(
                lifetime,
                window,
                "Closing",
                new System.ComponentModel.CancelEventHandler((s, e) =>
                    {
                        // Autosave is shut down before the screen state is saved, and the close is
                        // then allowed to go ahead.
                        appModel.AutosaveController.Shutdown();
                        ApplicationStateIO.SaveAppState(appModel.ScreenState);
                        e.Cancel = false;
                    }));
        }

        /// <summary>
        /// Attempt to intercept all key-bindings that should be applied globally
        /// and send them to appropriate places.
        /// </summary>
        void RegisterKeyBindings(ICAKeyBindings bindings)
        {
            window.KeyDown += (s, e) =>
                {
                    // Keys typed into a text box are left to it, so typing text does not fire
                    // shortcuts.
                    if (e.OriginalSource is System.Windows.Controls.TextBox)
                    {
                        return;
                    }
                    bindings.GlobalBindings.KeyPressed(e.Key, Keyboard.Modifiers);
                    // Editor bindings apply only on the clip editor screen; global bindings apply
                    // everywhere.
                    if (appModel.ScreenState.ScreenType.Current == AppScreenType.EditClip)
                    {
                        bindings.EditorScreenBindings.KeyPressed(e.Key, Keyboard.Modifiers);
                    }
                };

            window.KeyUp += (s, e) =>
                {
                    if (e.OriginalSource is System.Windows.Controls.TextBox)
                    {
                        return;
                    }
                    bindings.GlobalBindings.KeyReleased(e.Key);
                    if (appModel.ScreenState.ScreenType.Current == AppScreenType.EditClip)
                    {
                        bindings.EditorScreenBindings.KeyReleased(e.Key);
                    }
                };
        }

        void RegisterWindowTitle(CancellationToken lifetime)
        {
            var ss = appModel.ScreenState;
            // The title is rebuilt on each screen type change from whichever project and clip are
            // current then.
            ss.ScreenType.Subscribe(x =>
                {
                    string projectName = ss.CurrentProject == null ? null : ss.CurrentProject.ProjectName;
                    string clipName = ss.CurrentClip == null ? null : ss.CurrentClip.Name.Current;
                    window.Title = GetTitleText(projectName, clipName);
                }, lifetime);
        }

        /// <summary>
        /// With project "Farm" and clip "Intro", this gives the application title followed by " -
        /// Farm - Intro". A clip name is appended only when there is also a project.
        /// </summary>
        static string GetTitleText(string projectName, string clipName)
        {
            string title = ApplicationConstants.SkuSettings.ApplicationTitle;
            if (projectName != null)
            {
                title += " - " + projectName;
                if (clipName != null)
                {
                    title += " - " + clipName;
                }
            }
            return title;
        }

        MainContentController mainContentController;

        DialogController dialogController;
    }
}
