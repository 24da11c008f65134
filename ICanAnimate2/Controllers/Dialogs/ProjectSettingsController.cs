/*
 * Shows the project settings dialog and writes the user's choices straight back to the project.
 * The frame rate list holds the fixed AllowedFps values. The aspect ratio list holds one display
 * wrapper for each AspectRatio enum value. Both lists preselect the project's current values, and
 * their change listeners assign each new selection to the project.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace ICanAnimate2.Controllers.Dialogs
{
    public static class ProjectSettingsController
    {
        private static readonly double[] AllowedFps = { 24, 25, 30 };
      
        public static void Build(CancellationToken lifetime, ProjectSettingsView view, ApplicationModel appModel, AppCommands commands, Project project)
        {
            view.fpsList.Items.Clear();
            foreach (var fps in AllowedFps)
            {
                view.fpsList.Items.Add(fps);
            }
            // Selecting by value works only if the project's rate equals one of the allowed
            // doubles; otherwise nothing is selected.
            view.fpsList.SelectedItem = project.Fps.Current;

            var aspectRatios = Enum.GetValues(typeof(AspectRatio)).Cast<AspectRatio>().Select(x => new AspectRatioDisplay(x));
            view.aspectRatios.Items.Clear();
            foreach (var ratio in aspectRatios)
            {
                view.aspectRatios.Items.Add(ratio);
            }
            // A new wrapper can select the matching listed item because Equals and GetHashCode
            // compare the wrapped ratio.
            view.aspectRatios.SelectedItem = new AspectRatioDisplay(project.AspectRatio.Current);

            view.closeButton.WhenClicked(lifetime, () =>
            {
                appModel.ScreenState.ShowDialog(ModalDialog.None, null);
            });

            BindingListener.WhenChanged(lifetime, view.fpsList, ListBox.SelectedItemProperty, (double value) =>
            {
                project.Fps.Current = value;
            });
            BindingListener.WhenChanged(lifetime, view.aspectRatios, ListBox.SelectedItemProperty, (AspectRatioDisplay value) =>
            {
                project.AspectRatio.Current = value.AspectRatio;
            });
        }
    }

    /// <summary>
    /// Wraps an AspectRatio for the list: equality follows the wrapped value, and ToString gives
    /// the translated name, or an empty string for values outside the three named cases.
    /// </summary>
    public class AspectRatioDisplay
    {
        public AspectRatio AspectRatio { get; private set; }

        public AspectRatioDisplay(AspectRatio ratio)
        {
            AspectRatio = ratio;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is AspectRatioDisplay)) return false;
            return this.AspectRatio.Equals(((AspectRatioDisplay)obj).AspectRatio);
        }

        public override int GetHashCode()
        {
            return AspectRatio.GetHashCode();
        }

        public override string ToString()
        {
            switch (AspectRatio)
            {
                case AspectRatio.Wide:
                    return XamlTranslate.TranslationManager.TranslateString("ProjectSettingsAspectWide");
                case AspectRatio.Standard:
                    return XamlTranslate.TranslationManager.TranslateString("ProjectSettingsAspectStandard");
                case AspectRatio.Cinema:
                    return XamlTranslate.TranslationManager.TranslateString("ProjectSettingsAspectCinema");
                default: return "";
            }
        }

    }
}
