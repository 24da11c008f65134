/*
 * Runs the import dialog for one package file. It proposes a project name from the file name and
 * checks each edit of that name against the library. On OK it imports the file into a folder named
 * after the chosen name. The import is queued on the dispatcher at render priority after switching
 * to the second page, and the dialog is closed in the same handler.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class ImportController
    {
        public static void Build(CancellationToken lifetime, ImportView view, string filename, ApplicationModel appModel, AppCommands commands)
        {
            // Changing the extension and then stripping it leaves the bare file name, so
            // "C:\a\Walk.ica2project" gives "Walk".
            var docName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(filename, ".icananimate2")));
            view.nameBox.Text = docName;
            view.page2Container.Visibility = Visibility.Hidden;

            view.okButton.WhenClicked(lifetime, () =>
            {
                var documentFolderName = view.nameBox.Text + ".icananimate2";
                view.page1Container.Visibility = Visibility.Hidden;
                view.page2Container.Visibility = Visibility.Visible;

                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    appModel.Library.ImportProject(filename, documentFolderName)), DispatcherPriority.Render);
                
                appModel.ScreenState.ShowDialog(ModalDialog.None, null);
            });

            view.cancelButton.WhenClicked(lifetime, () =>
            {
                appModel.ScreenState.ShowDialog(ModalDialog.None, null);
            });

            BindingListener.TrackValue(lifetime, view.nameBox, TextBox.TextProperty, (string value) =>
            {
                var status = appModel.Library.IsDocumentNameValidAndUnused(value);
                // OK is enabled only for a valid, unused name; each other status shows its own
                // warning label.
                view.okButton.IsEnabled = status == DocumentEnumeration.FolderNameStatus.ValidAndUnused;
                view.invalidLabel.Visibility = status == DocumentEnumeration.FolderNameStatus.Invalid ? Visibility.Visible : Visibility.Hidden;
                view.nameUsedLabel.Visibility = status == DocumentEnumeration.FolderNameStatus.Used ? Visibility.Visible : Visibility.Hidden;
            });

        }

    }
}
