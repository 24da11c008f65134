/*
 * Builds the view model behind the clip editing page. It exposes the clip's frame multiplier,
 * background color and an effective frame rate text as named outputs of a child FRPViewModel.
 * Edits from the view are fed back into the clip, and track insertion commands become
 * TrackCommands calls against the project's command buffer. The fps text is recomputed when the
 * project fps, the clip's multiplier or the UI language changes, so its translated label stays
 * current. All wiring happens in the constructor.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;

using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModelView;
using MvvmLib;
using System.Windows.Media;

namespace ICanAnimate2.ViewModel.Pages
{
	public class EditPage : ViewModelBase
	{
        Project project;
        Clip clip;

		public EditPage(Project project,
                        Clip clip,
                        AppCommands commands,
                        AppQueries queries,
                        ApplicationModel appModel)
		{
            this.project = project;
            this.clip = clip;

            // Emits true once at subscription and again on each UI language change; the initial
            // value lets the CombineLatest below produce text before any language change happens.
            var uiLanguageReset = appModel.ScreenState.ViewState.CurUILanguage.Select(_ => true).Merge(Observable.Repeat(true, 1));

            // The language signal is paired with the fps only to re-emit the same fps after a
            // language switch, so FpsText runs again and re-translates its label.
            var dispFps = project.Fps.CombineLatest(uiLanguageReset, (left, right) => left);

			tempChildVm.RegisterOutput("EffectiveFps",
                            dispFps.CombineLatest(clip.FrameMultiplier, (fps, mul) => FpsText(fps, mul)));

			tempChildVm.RegisterOutput("FrameMultiplierValue", clip.FrameMultiplier.Select(x => (double)x));
			// The view edits the multiplier as a double and the cast truncates it, so 2.7 becomes
			// 2.
			tempChildVm.RegisterInput<double>("FrameMultiplierValue").Subscribe(x => clip.SetFrameMultiplier((int)(x)));

			tempChildVm.RegisterOutput("BackgroundColor", clip.BackgroundColor);
			tempChildVm.RegisterInput<Color>("BackgroundColor").Subscribe(clip.SetBackgroundColor);

            tempChildVm.RegisterCommand("InsertAudioTrack").Subscribe(_ =>
            {
                TrackCommands.AddAudioTrack(project.CommandBuffer, clip);
            });

            tempChildVm.RegisterCommand("InsertTitlesTrack").Subscribe(_ =>
            {
                TrackCommands.AddTitlesTrack(project.CommandBuffer, clip, project);
            });

			tempChildVm.RegisterCommand("InsertDrawingTrack").Subscribe(x =>
			{
			    TrackCommands.AddDrawingTrack(project.CommandBuffer, clip);
			});

			tempChildVm.RegisterCommand("InsertBgImageTrack").Subscribe(x =>
			{
                string file = Dialogs.ShowImportImageDialog();
                // A null result from the dialog leaves the clip unchanged.
                if (file != null)
                {
                    // The chosen file is first imported into the project, and the returned
                    // resource becomes the background image of the new track.
                    var newImage = DrawingObject.BackgroundImageFromResource(project.ImportDrawingImage(file));
                    TrackCommands.AddBgImageTrack(project.CommandBuffer, clip, newImage);
                }
			});

            tempChildVm.RegisterCommand("InsertVideoTrack").Subscribe(x =>
            {
                string file = Dialogs.ShowImportVideoDialog();
                if (file != null)
                {
                    TrackCommands.AddVideoTrack(project.CommandBuffer, project, clip, file, appModel);
                }
            });
		}

        /// <summary>
        /// Divides the project fps by the clip's frame multiplier: 25 fps with multiplier 2 gives
        /// 12.5, formatted with at most two decimals and no trailing zeros, as in "(label: 12.5)".
        /// </summary>
        static string FpsText(double projectFps, int clipFrameMultiplier)
        {
			double fps = projectFps / clipFrameMultiplier;
			return string.Format("({0}: {1:######.##})", XamlTranslate.TranslationManager.TranslateString("TimelineEffectiveFps"), fps);
        }

        #region Temporary values
        /// <summary>
        /// The view binds to every output, input and command registered by this page through
        /// TempChildVM.
        /// </summary>
        FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM
        {
            get { return tempChildVm; }
        }
		#endregion
	}
}
