/*
 * Builds the view model for one clip thumbnail, registering named constants, outputs and commands
 * on an FRPViewModel child that the view binds to. The thumbnail image is rendered once at
 * construction, and a double click opens the clip through the application model's screen state.
 * Renaming works in place: StartEditing seeds the editor text and sets isEditing, the editor's
 * input keeps editorName current, Return or losing focus renames the clip and ends editing, and
 * Escape ends editing without renaming. The name and editor visibilities are both derived from
 * isEditing, so exactly one of them shows.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ICanAnimate2.Model;
using ICanAnimate2.Imaging;
using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Subjects;
using System.Windows;

namespace ICanAnimate2.ViewModel
{
	public class ClipThumbViewModel : MvvmLib.ViewModelBase
	{
		FRPViewModel tempChildVM = new FRPViewModel();
		public FRPViewModel TempChildVM { get { return tempChildVM; } }

		private const int RenderWidth = 320;
		private const int RenderHeight = 200;
		/// <summary>
		/// Starts false, so the name shows and the editor stays hidden until StartEditing.
		/// </summary>
		private BehaviorSubject<bool> isEditing = new BehaviorSubject<bool>(false);
		/// <summary>
		/// Holds the text being edited apart from clip.Name, so Escape leaves the clip's name
		/// unchanged.
		/// </summary>
		private Value<string> editorName = new Value<string>("");

		private Clip clip;
		private Project project;
		private AppQueries queries;

		public ClipThumbViewModel(Clip clip, Project project, AppQueries queries, ApplicationModel appModel)
		{
			this.clip = clip;
			this.project = project;
			this.queries = queries;

			tempChildVM.RegisterConstant("Image", RenderClipThumbnail(project, clip, queries));
			tempChildVM.RegisterConstant("Duration", clip.GetDurationInFrames().ToString());
			
			tempChildVM.RegisterOutput("TransitionVisibility", clip.IntroTransition
				.Select(x => x != TransitionType.None)
				.ToVisibility());
			tempChildVM.RegisterCommand("MouseLeftButtonDown")
				.Subscribe(arg =>
					{
						var eventArgs = ((arg as MvvmLib.SCommandArgs).EventArgs as System.Windows.Input.MouseButtonEventArgs);
						// A ClickCount of 2 marks a double click; single clicks are ignored.
						if (eventArgs.ClickCount == 2)
						{
							appModel.ScreenState.OpenClip(clip);
						}
					});

			// Editing 
			Action okEditing = () =>
			{
				clip.Rename(editorName.Current);
				isEditing.OnNext(false);
			};
			Action cancelEditing = () =>
			{
				isEditing.OnNext(false);
			};
			
			tempChildVM.RegisterOutput("Name", clip.Name);
			tempChildVM.RegisterOutput("EditorName", editorName);
			tempChildVM.RegisterInput<string>("EditorName")
				.Subscribe(x => editorName.Current = x);

			tempChildVM.RegisterCommand("EditorLostFocus")
				.Subscribe(x => okEditing());

			var editorKeyDown = tempChildVM.RegisterCommand("EditorKeyDown")
				.Select(x => (x as MvvmLib.EventParameters).EventArgs as System.Windows.Input.KeyEventArgs);
			// Setting Handled stops Return and Escape from routing further once they have ended
			// editing.
			editorKeyDown
				.Where(x => x.Key == System.Windows.Input.Key.Return)
				.Do(x => x.Handled = true)
				.Subscribe(x =>
				{
					okEditing();
				});
			editorKeyDown
				.Where(x => x.Key == System.Windows.Input.Key.Escape)
				.Do(x => x.Handled = true)
				.Subscribe(x =>
				{
					cancelEditing();
				});

			tempChildVM.RegisterOutput("NameVisibility", isEditing.Select(x => !x).ToVisibility());
			tempChildVM.RegisterOutput("EditorVisibility", isEditing.ToVisibility());
		}

		private static System.Windows.Media.Imaging.BitmapSource RenderClipThumbnail(Project project, Clip clip, AppQueries queries)
		{
			var instance = queries.RenderClipThumbnail(project, clip, RenderWidth, RenderHeight);
			var bitmapSource = instance.ToBitmapSource();
			instance.Dispose();

			return bitmapSource;
		}

		public void StartEditing()
		{
			// The editor text is seeded before isEditing turns true, so the editor shows the
			// current name when it appears.
			editorName.Current = clip.Name.Current;
			isEditing.OnNext(true);
		}

		internal Clip Clip { get { return clip; } }
	}
}
