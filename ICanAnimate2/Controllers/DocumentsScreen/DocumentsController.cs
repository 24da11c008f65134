/*
 * Drives the documents screen: it lists the library's project previews, enables the project
 * buttons only while a row is selected, and routes buttons, double-click and keys to open, share,
 * export, rename, delete, new and import. The list is rebuilt from Library.Previews at
 * construction and whenever PreviewsChanged fires. Each row is a ListViewItem whose Tag holds the
 * preview and whose content has its own DocumentItemController. Actions on the selection read the
 * preview back from the selected row's Tag, and dialogs open through ScreenState with a modal type
 * and an argument.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3;
using ICanAnimate2.WpfHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ICanAnimate2.Controllers.DocumentsScreen
{
    public class DocumentsController
    {
        private CancellationToken lifetime;
        private ApplicationModel appModel;
        private AppQueries queries;
        private DocumentsView view;

        public DocumentsController(CancellationToken lifetime, ApplicationModel appModel, AppCommands commands, AppQueries queries, DocumentsView view)
        {
            this.lifetime = lifetime;
            this.appModel = appModel;
            this.queries = queries;
            this.view = view;

            var documentControllers = new List<DocumentItemController>();
            var docItemLifetimes = new CancellationTokenSource();

            // Cancelling the old token source first ends the item controllers of the previous
            // list, which are dropped, so rename finds only the current ones. Each rebuild then
            // hands a fresh token to its new controllers.
            Action refreshPreviews = () =>
            {
                docItemLifetimes.Cancel();
                docItemLifetimes = new CancellationTokenSource();
                documentControllers.Clear();

                view.documentList.Items.Clear();
                foreach (var proj in appModel.Library.Previews)
                {
                    var wrapper = new ListViewItem();
                    wrapper.Tag = proj;

                    var docItem = new DocumentItemView();
                    wrapper.Content = docItem;
                    var docController = new DocumentItemController(docItemLifetimes.Token, proj, wrapper, docItem, appModel, queries);
                    documentControllers.Add(docController);
                    view.documentList.Items.Add(wrapper);
                }
            };

            // The subscription is tied to the screen's lifetime, while the item controllers use
            // the separate, resettable token source.
            appModel.Library.PreviewsChanged.Subscribe((unit) =>
            {
                refreshPreviews();
            }, lifetime);

            refreshPreviews();



            var projectButtons = new FrameworkElement[] { view.openProjectButton, view.shareProjectButton, view.exportButton, view.renameButton, view.deleteButton };
            BindingListener.TrackValue(lifetime, view.documentList, Selector.SelectedIndexProperty, (int selection) =>
            {
                // SelectedIndex is -1 when nothing is selected, which disables every button in the
                // group.
                var enabled = selection >= 0;
                foreach (var tool in projectButtons)
                {
                    tool.IsEnabled = enabled;
                }
            });

            view.newProjectButton.WhenClicked(lifetime, () => appModel.NewProject());
            view.importProjectButton.WhenClicked(lifetime, () =>
            {
                var dialog = GetImportFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    // The chosen path becomes the import dialog's argument, and the import itself
                    // happens in that dialog.
                    appModel.ScreenState.ShowDialog(ModalDialog.Import, dialog.FileName);
                }
            });
            view.openProjectButton.WhenClicked(lifetime, () =>
            {
                OpenSelected();
            });
            view.shareProjectButton.WhenClicked(lifetime, () =>
            {
                if (SelectedProject != null)
                {
                    var dialog = GetShareDialog(SelectedProject.ProjectName);
                    if (dialog.ShowDialog() == true)
                    {
                        // The package is saved here, and its result is passed to the share dialog
                        // for display.
                        var result = SelectedProject.SavePackage(dialog.FileName);
                        appModel.ScreenState.ShowDialog(ModalDialog.Share, result);
                    }
                }
            });
            view.exportButton.WhenClicked(lifetime, () =>
            {
                if (SelectedProject != null)
                {
                    Clip initialClip;
                    // Export opens the full project from its preview so that the export dialog
                    // receives a Project; the initial clip is not used here.
                    var project = appModel.Library.OpenProject(SelectedProject, out initialClip);
                    appModel.ScreenState.ShowDialog(ModalDialog.Export, project);
                }
            });
            view.renameButton.WhenClicked(lifetime, () =>
            {
                RenameSelected(documentControllers);
            });
            view.deleteButton.WhenClicked(lifetime, () =>
            {
                ShowDeletePrompt();
            });

            // Double-clicking the list opens the current selection, if there is one.
            WpfEventObserver.MouseDoubleClick(lifetime, view.documentList, (args) =>
            {
                OpenSelected();
            });

            // Delete and Backspace both prompt for deletion; each handled key is marked so it goes
            // no further.
            WpfEventObserver.KeyDown(lifetime, view, (args) =>
            {
                if (args.Key == Key.Delete || args.Key == Key.Back)
                {
                    ShowDeletePrompt();
                    args.Handled = true;
                }
                else if (args.Key == Key.Return)
                {
                    OpenSelected();
                    args.Handled = true;
                }
                else if (args.Key == Key.F2)
                {
                    RenameSelected(documentControllers);
                    args.Handled = true;
                }
            });
        }

        private ProjectPreview SelectedProject
        {
            get
            {
                if (view.documentList.SelectedItem == null) return null;
                // Rows are the ListViewItem wrappers built in refreshPreviews, whose Tag holds the
                // preview.
                return (view.documentList.SelectedItem as FrameworkElement).Tag as ProjectPreview;
            }
        }

        /// <summary>
        /// Opening goes through ScreenState, whereas export opens the project through the library
        /// directly.
        /// </summary>
        private void OpenSelected()
        {
            if (SelectedProject != null)
            {
                appModel.ScreenState.OpenProject(SelectedProject);
            }
        }

        /// <summary>
        /// Finds the item controller built for the selected preview, matching by reference, and
        /// starts inline rename on it. The list passed in is the one that refreshPreviews keeps
        /// current.
        /// </summary>
        public void RenameSelected(IEnumerable<DocumentItemController> documentControllers)
        {
            if (SelectedProject != null)
            {
                var controller = documentControllers.FirstOrDefault(x => x.ProjectPreview == SelectedProject);
                if (controller != null)
                {
                    controller.StartRename();
                }
            }

        }

        /// <summary>
        /// The prompt appears even with nothing selected; the selection is checked only after the
        /// user answers Yes.
        /// </summary>
        private void ShowDeletePrompt()
        {
            if (MessageBox.Show("Are you sure you want to delete this project?", 
                "Confirm delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (SelectedProject != null)
                {
                    appModel.Library.DeleteProject(SelectedProject);
                }
            }
        }

        /// <summary>
        /// Accepts both .ica2project and .ksica files under one translated description.
        /// </summary>
        private static Microsoft.Win32.OpenFileDialog GetImportFileDialog()
        {
            return new Microsoft.Win32.OpenFileDialog()
            {
                Filter = string.Format(XamlTranslate.TranslationManager.TranslateString("ProjectsImportDescription") + "|*{0};*{1}", ".ica2project", ".ksica"),
                FilterIndex = 1
            };
        }
        /// <summary>
        /// The filter label combines the application title with the translated share description.
        /// </summary>
        private static Microsoft.Win32.SaveFileDialog GetShareDialog(string defaultName)
        {
            return new Microsoft.Win32.SaveFileDialog()
            {
                FileName = defaultName,
                DefaultExt = ".ica2project",
                Filter = string.Format(Model.ApplicationConstants.SkuSettings.ApplicationTitle + " " + XamlTranslate.TranslationManager.TranslateString("ProjectsShareDescription") + "|*{0}", ".ica2project")
            };
        }

    }
}
