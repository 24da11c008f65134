/*
 * Shows modal dialogs in the main window's modal host whenever the screen state's active dialog
 * changes. Each change cancels the previous dialog's token and builds a view for the new dialog
 * kind and its argument. The view is wired to a controller whose token is linked to the overall
 * lifetime, so either a dialog change or the end of that lifetime stops it. Kinds without a view,
 * or whose preconditions fail, put null in the host and clear it.
 */
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.View3;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System.Windows.Controls;
using XamlTranslate;
using ICanAnimate2.Model;
using ICanAnimate2.Controllers.Dialogs;
using System.Threading;
using UserSettings = ICanAnimate2.View3.Dialogs.UserSettings;

namespace ICanAnimate2.ViewControllers
{
    public class DialogController
    {
        public DialogController(CancellationToken lifetime, ApplicationModel appModel, MainWindowContent mainContent, AppCommands commands)
        {
            // Starts unlinked; it is only cancelled, on the first dialog value, before being
            // replaced by a linked source.
            var dialogLifetimeSrc = new CancellationTokenSource();
            // The callback receives a pair of the dialog kind and its argument.
            appModel.ScreenState.GetActiveDialog().LatestValue(lifetime, dialogValue =>
            {
                ModalDialog dialog = dialogValue.Item1;
                object arg = dialogValue.Item2;
                // The previous dialog's handlers and timers end with it.
                dialogLifetimeSrc.Cancel();
                // Linked to the outer lifetime, so dialog controllers also stop when this
                // controller's lifetime ends.
                dialogLifetimeSrc = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
                // Assigning the new content replaces the previous dialog view, and null clears the
                // host.
                mainContent.modalHost.Content = GetContentForDialog(dialogLifetimeSrc.Token, dialog, arg, appModel, commands);
            });
        }

        /// <summary>
        /// Chooses and builds the view for one dialog kind. The meaning of arg depends on the kind:
        /// a Project for Export, a file path string for Import and ProjectOpenFail, a
        /// ShareProgressFuture for Share; other kinds ignore it. Kinds with no case, such as None,
        /// return null.
        /// </summary>
        static object GetContentForDialog(CancellationToken lifetime, ModalDialog dialog, object arg, ApplicationModel appModel, AppCommands commands)
        {
            switch (dialog)
            {
                default:
                    return null;
                case ModalDialog.NotInTrial:
                    {
                        var view = new NotInTrialView();
                        NotInTrialController.Build(lifetime, view, appModel.ScreenState);
                        return view;
                    }
                case ModalDialog.About:
                    {
                        var view = new AboutView();
                        AboutController.Build(lifetime, view, appModel.ScreenState);
                        return view;
                    }
                case ModalDialog.Registration:
                    {
                        var view = new RegistrationView();
                        RegistrationController.Build(lifetime, view, appModel, commands);
                        return view;
                    }
                case ModalDialog.CheckForUpdates:
                    {
                        var view = new CheckForUpdateView();
                        CheckForUpdateController.Build(lifetime, view, appModel.ScreenState);
                        return view;
                    }
                case ModalDialog.ProjectSettings:
                    return BuildProjectSettingsView(lifetime, appModel, commands);

                case ModalDialog.Timelapse:
                    return BuildTimelapseView(lifetime, appModel, commands);

                case ModalDialog.Export:
                    // A direct cast, so an argument of another type throws here instead of
                    // yielding no view.
                    return BuildExportView(lifetime, (Project)arg, appModel, commands);

                case ModalDialog.Import:
                    {
                        var view = new ImportView();
                        ImportController.Build(lifetime, view, (string)arg, appModel, commands);
                        return view;
                    }
                case ModalDialog.Share:
                    return BuildShareView(lifetime, arg, appModel.ScreenState);

                case ModalDialog.SaveFail:
                    {
                        var view = new SaveFailView();
                        SaveFailController.Build(lifetime, view, appModel.AutosaveController);
                        return view;
                    }
                case ModalDialog.ProjectOpenFail:
                    {
                        var view = new ProjectOpenFailView();
                        // This dialog has no controller. The message and close button are wired
                        // here, and closing sets the active dialog back to None.
                        var path = (string)arg;
                        view.messageArea.Text = TranslationManager.TranslateString("ProjectOpenFail") + "\n" + path;
                        view.closeButton.WhenClicked(lifetime, () => 
                        {
                            appModel.ScreenState.ShowDialog(ModalDialog.None, null);
                        });

                        return view;
                    }
                case ModalDialog.UserSettings:
                    {
                        var view = new UserSettings();
                        UserSettingsController.Build(lifetime, view, appModel.ScreenState, commands);
                        return view;
                    }
            }
        }

        static object BuildProjectSettingsView(CancellationToken lifetime, ApplicationModel appModel, AppCommands commands)
        {
            // Without an open project there is nothing to configure, so no view is shown.
            if (appModel.ScreenState.CurrentProject != null)
            {
                var project = appModel.ScreenState.CurrentProject;
                var view = new ProjectSettingsView();
                ProjectSettingsController.Build(lifetime, view, appModel, commands, project);
                return view;
            }
            return null;
        }

        static object BuildTimelapseView(CancellationToken lifetime, ApplicationModel appModel, AppCommands appCommands)
        {
            // Timelapse works on the current clip, so it is only offered on the clip editing
            // screen.
            if (appModel.ScreenState.ScreenType.Current != AppScreenType.EditClip)
                return null;
            var view = new TimelapseView();
            TimelapseController.Build(lifetime, view, appModel, appCommands, 
                appModel.ScreenState.CurrentProject, appModel.ScreenState.CurrentClip);
            return view;
        }

        static object BuildExportView(CancellationToken lifetime, Project project, ApplicationModel appModel, AppCommands appCommands)
        {
            // ExportController fills this border itself; the zero-thickness border serves only as
            // a container.
            Border root = new Border();
            root.BorderThickness = new System.Windows.Thickness(0);
            ExportController.Build(lifetime, root, project, appModel, appCommands);
            return root;
        }

        static object BuildShareView(CancellationToken lifetime, object shareProgressFuture, ScreenState screenState)
        {
            // Unlike Export, an argument of the wrong type yields no view instead of an exception.
            if (shareProgressFuture is Model.ShareProgressFuture)
            {
                var view = new ShareView();
                ShareController.Build(lifetime, view, (Model.ShareProgressFuture)shareProgressFuture, screenState);
                return view;
            }
            return null;
        }
    }
}
