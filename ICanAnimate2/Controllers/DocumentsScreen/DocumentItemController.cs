/*
 * Fills one entry of the projects list from a ProjectPreview (name, translated frame and date
 * info, preview thumbnails) and switches it between a read-only name label and an editable name
 * box. Clicking the name of an item that was already selected starts a rename. Return or focus
 * loss passes the typed name to the library, and Escape only leaves edit mode. The isEditing flag
 * decides which of the two name elements is visible. Every listener is registered against the
 * lifetime token the controller receives.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICanAnimate2.Imaging;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.View3;
using ICanAnimate2.WpfHelpers;
using XamlTranslate;

namespace ICanAnimate2.Controllers.DocumentsScreen
{
    public class DocumentItemController
    {
        private CancellationToken lifetime;
        /// <summary>
        /// Only this flag decides whether the label or the editor is shown; the LatestValue
        /// subscription in the constructor applies each change to both elements.
        /// </summary>
        private Value<bool> isEditing = new Value<bool>(false);
        private DocumentItemView view;
        public ProjectPreview ProjectPreview { get; private set; }

        public DocumentItemController(CancellationToken lifetime, ProjectPreview preview, ListViewItem itemContainer, DocumentItemView view, 
            ApplicationModel appModel, AppQueries queries)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.ProjectPreview = preview;

            view.projectName.Text = preview.ProjectName;

            // Rebuilds the info text whenever the UI language changes, so the translated labels
            // follow the current language.
            appModel.ScreenState.ViewState.CurUILanguage.Listen(lifetime, () => { view.info.Text = InfoForProject(preview); });

            // A null frame entry adds a null item, so the thumbnails keep their positions; each
            // loaded bitmap is disposed once it has been converted to a BitmapSource.
            foreach (var bs in preview.PreviewFrames.Select(x =>
            {
                if (x == null)
                    return null;

                using (var bitmap = queries.GetProjectPreviewFrame(x, preview))
                {
                    return bitmap.ToBitmapSource();
                }
            }))
            {
                view.previewFrames.Items.Add(bs);
            }

            var isSelected = BindingListener.TrackAsValue<bool>(lifetime, itemContainer, ListBoxItem.IsSelectedProperty);
            // Selection is sampled at mouse-down because the click that first selects the item
            // would already read as selected by mouse-up, and would start a rename on that first
            // click.
            var wasSelectedAtMouseDown = false;
            WpfEventObserver.MouseLeftButtonDown(lifetime, view.projectName, () => { wasSelectedAtMouseDown = isSelected.Current; });
            WpfEventObserver.MouseLeftButtonUp(lifetime, view.projectName, () =>
            {
                if (wasSelectedAtMouseDown)
                {
                    StartRename();
                }
            });

            WpfEventObserver.LostFocus(lifetime, view.editorName, () =>
            {
                OkEditing(appModel, this.ProjectPreview, view);

                this.isEditing.Current = false;
            });
            WpfEventObserver.KeyDown(lifetime, view.editorName, args =>
            {
                if (args.Key == Key.Return)
                {
                    // Marking Return and Escape as handled keeps them from reaching other
                    // handlers.
                    args.Handled = true;
                    OkEditing(appModel, this.ProjectPreview, view);

                    this.isEditing.Current = false;
                }
                else if (args.Key == Key.Escape)
                {
                    args.Handled = true;
                    this.isEditing.Current = false;
                }
            });
            // Hidden rather than Collapsed keeps both elements' layout space, so swapping them
            // does not shift the row.
            isEditing.LatestValue(lifetime, value =>
            {
                view.projectName.Visibility = value ? Visibility.Hidden : Visibility.Visible;
                view.editorName.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            });
        }

        /// <summary>
        /// Copies the current name into the editor before showing it, so an edit always starts from
        /// the stored name.
        /// </summary>
        public void StartRename()
        {
            view.editorName.Text = this.ProjectPreview.ProjectName;
            isEditing.Current = true;
        }

        private static void OkEditing(ApplicationModel appModel, ProjectPreview preview, DocumentItemView view)
        {
            // The text is passed to Rename as typed, including when it is empty or unchanged.
            var newProjectName = view.editorName.Text;
            appModel.Library.Rename(preview, newProjectName);
        }

        /// <summary>
        /// With TotalFrames 12 this gives "12 " plus the translated frames label, then a new line,
        /// the translated last-modified label and the date as two-digit day, short month name and
        /// four-digit year.
        /// </summary>
        private static string InfoForProject(ProjectPreview document)
        {
            var frames = document.TotalFrames == 1 
                ? "1 frame" 
                : document.TotalFrames + " " + TranslationManager.TranslateString("ProjectsFrames");
            return string.Format("{0}\n{1}: {2}",
                frames,
                TranslationManager.TranslateString("ProjectsLastModified"),
                document.LastModifiedUtc.ToString("dd MMM yyyy"));
        }
    }
}
