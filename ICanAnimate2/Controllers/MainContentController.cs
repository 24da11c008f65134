/*
 * Sets up the main window's shared content: it installs a crossfade transition on the content
 * container, wires the menu items to modal dialogs, polls for updates and shows an update button,
 * and drives the back-navigation button from the current screen. Every subscription and timer is
 * tied to the lifetime token passed in. The screen type and UI language observables from the
 * application model are the shared state that the menu and nav-button handlers react to. The
 * constructor does all the wiring, then hands the same dependencies to MainContentScreens.Build to
 * create the screens themselves.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.Model;
using GongSolutions.Wpf.DragDrop;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.WpfHelpers;
using ICanAnimate2.View3;
using ICanAnimate2.View;
using XamlTranslate;
using Transitionals;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace ICanAnimate2.Controllers
{
    /// <summary>
    /// This class exists simply to organize the content within the MainWindow.
    /// </summary>
    public class MainContentController
    {
        /// <summary>
        /// Passed to every WhenClicked, LatestValue, Listen and timer registration below, so
        /// cancelling it ends those subscriptions together.
        /// </summary>
        private CancellationToken lifetime;
        private ICanAnimate2.View3.MainWindowContent view;
        private ApplicationModel appModel;
        private AppCommands commands;

        public MainContentController(CancellationToken lifetime, ICanAnimate2.View3.MainWindowContent view, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.appModel = appModel;
            this.commands = commands;

            // Screen changes inside the content container fade from one screen into the next.
            view.contentContainer.Transition = new CrossfadeTransition();

            RegisterUserActions();
            RegisterUpdates();
            RegisterNavButton();
            MainContentScreens.Build(lifetime, view, appModel, commands, queries);
        }

        private void RegisterUserActions() {
            view.manualMenuItem.WhenClicked(lifetime, SkuSpecificActions.ShowManual);

            view.updatesMenuItem.WhenClicked(lifetime, () => {
                appModel.ScreenState.ShowDialog(ModalDialog.CheckForUpdates, null);
            });

            view.settingsMenuItem.WhenClicked(lifetime, () => {
                appModel.ScreenState.ShowDialog(ModalDialog.UserSettings, null);
            });

            view.aboutMenuItem.WhenClicked(lifetime, () => {
                appModel.ScreenState.ShowDialog(ModalDialog.About, null);
            });
            
            view.projectSettingsMenuItem.WhenClicked(lifetime, () => {
                appModel.ScreenState.ShowDialog(ModalDialog.ProjectSettings, null);
            });

            view.exportMenuItem.WhenClicked(lifetime, () => {
                // Export is the only dialog here that receives an argument, the currently open
                // project; the others get null.
                appModel.ScreenState.ShowDialog(ModalDialog.Export, appModel.ScreenState.CurrentProject);
            });
            
            view.registerMenuItem.WhenClicked(lifetime, () => {
                // Re-checked on click, so the dialog does not open if registration completed after
                // the menu item was last shown.
                if (!appModel.RegistrationConfig.IsRegistered()) {
                    appModel.ScreenState.ShowDialog(ModalDialog.Registration, null);
                }
            });

            // The Project menu is shown only while a project is open, on the Clips or EditClip
            // screen, and is collapsed on the Projects screen.
            appModel.ScreenState.ScreenType.LatestValue(lifetime, (screenType) => {
                bool showProjectMenu = screenType == AppScreenType.EditClip || screenType == AppScreenType.Clips;
                view.projectMenuItem.Visibility = showProjectMenu ? Visibility.Visible : Visibility.Collapsed;
            });

            appModel.RegistrationConfig.CurrentRegistrationState.Listen(lifetime, () => {
                // Reads the registration status again instead of relying on the event, so the
                // Register item disappears as soon as the app counts as registered.
                bool unregistered = !appModel.RegistrationConfig.IsRegistered();
                view.registerMenuItem.Visibility = unregistered ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void RegisterUpdates() {
            // Captured by both closures: the timer callback writes the latest download URL and the
            // click handler reads it, so it stays null until the first check returns.
            string updateDownloadUrl = null;
            SimpleTimers.Every(lifetime, TimeSpan.FromSeconds(30), false, () => {
                UpdateChecker.Check((result) => {
                    // Each result re-evaluates visibility, so the button hides again if a later
                    // check no longer reports an update.
                    view.updateButton.Visibility = result.Status == UpdateStatus.UpdateAvailable ? Visibility.Visible : Visibility.Collapsed;
                    updateDownloadUrl = result.DownloadUrl;
                });
            });


            view.updateButton.WhenClicked(lifetime, () => {
                Uri downloadUri;
                // Only an absolute http or https URL is opened; a null, relative or other-scheme
                // value leaves the click doing nothing.
                if (updateDownloadUrl != null
                    && Uri.TryCreate(updateDownloadUrl, UriKind.Absolute, out downloadUri)
                    && (downloadUri.Scheme == Uri.UriSchemeHttp || downloadUri.Scheme == Uri.UriSchemeHttps)) {
                    Process.Start(updateDownloadUrl);
                }
            });
        }

        private void RegisterNavButton()
        {
            ScreenState ss = appModel.ScreenState;

            // Reads ScreenType.Current instead of a passed value, so both the language and the
            // screen-type subscriptions can share it.
            Action refreshNavText = () => {
                view.navButton.Content = GetNavText(ss.ScreenType.Current);
                view.navButton.Visibility = GetNavVisibility(ss.ScreenType.Current);
            };

            // A language change must redo the nav text and the menu, because both hold
            // already-translated strings.
            ss.ViewState.CurUILanguage.LatestValue(lifetime, (value) => {
                refreshNavText();
                view.TranslateMenu();
            });

            ss.ScreenType.LatestValue(lifetime, (value) => {
                refreshNavText();
            });

            view.navButton.Click += (s, e) => {
                if (ss.ScreenType.Current == AppScreenType.Clips) {
                    // On Clips, the project is saved first and navigation happens in the save
                    // callback, so the Projects screen opens only after the save finishes.
                    appModel.AutosaveController.DoSave(() => {
                        ss.ProjectsScreen();
                    });
                }
                else if (ss.ScreenType.Current == AppScreenType.EditClip) {
                    // On Projects the click does nothing; the button is collapsed there anyway.
                    ss.ClipsScreen(ss.CurrentProject);
                }
            };
        }

        private Visibility GetNavVisibility(AppScreenType screenType)
        {
            switch (screenType) {
                case AppScreenType.Projects: return Visibility.Collapsed;

                default: return Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs on every screen or language change, so any AppScreenType without a case here
        /// throws. For example, Clips gives "&lt; " plus the translated "NavigationProjects" text.
        /// </summary>
        private string GetNavText(AppScreenType screenType)
        {
            switch (screenType) {
                case AppScreenType.Projects:
                    return "";
                case AppScreenType.Clips:
                    return "< " + TranslationManager.TranslateString("NavigationProjects");
                case AppScreenType.EditClip:
                    return "< " + TranslationManager.TranslateString("NavigationClips");

                default:
                    throw UnexpectedEnumValue.Exception(screenType);
            }
        }
    }
}
