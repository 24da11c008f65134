using System;
using System.Collections.Generic;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Linq;
using System.Threading;

namespace ICanAnimate2.Model
{
	public class ScreenState
	{
		public readonly ViewState ViewState;
		public readonly ViewModelMessaging ViewModelMessaging;
		public readonly TabController TabController;
		public readonly DrawingState DrawingState;
		private readonly ProjectsLibrary library;
		private readonly Value<Tuple<ModalDialog, object>> activeDialog = new Value<Tuple<ModalDialog, object>>(Tuple.Create(ModalDialog.None, (object)null));

		public Project CurrentProject { get; private set; }
		public Clip CurrentClip { get; private set; }

		public readonly Value<AppScreenType> ScreenType = new Value<AppScreenType>(AppScreenType.Projects);

		public ScreenState(ProjectsLibrary library, CancellationToken lifetime)
		{
			this.library = library;
			this.ViewState = new ViewState();
			this.DrawingState = new DrawingState();
			this.TabController = new TabController();
			this.ViewModelMessaging = new ViewModelMessaging(TabController);
			this.ScreenType.Subscribe(x => this.ViewModelMessaging.StopAllPlayback(), lifetime);
		}

		public void ProjectsScreen()
		{
			this.CurrentProject = null;
			this.CurrentClip = null;
			this.ScreenType.Current = AppScreenType.Projects;
		}

		public void ClipsScreen(Project project)
		{
			this.CurrentProject = project;
			this.CurrentClip = null;
			this.ScreenType.Current = AppScreenType.Clips;
		}

		public void EditorScreen(Project project, Clip clip)
		{
			this.CurrentProject = project;
			this.CurrentClip = clip;
			this.ScreenType.Current = AppScreenType.EditClip;
		}

		public void OpenClip(Clip clip)
		{
			if (this.CurrentProject == null)
			{
				throw new InvalidOperationException("Cannot open clip: there is no open project");
			}
			if (!this.CurrentProject.Clips.Contains(clip))
			{
				throw new InvalidOperationException("Cannot open clip: current project does not contain the clip");
			}
			this.TabController.ChangeActiveTrack(null);
			this.TabController.ChangeTab(EditorTab.Capture);
			this.EditorScreen(this.CurrentProject, clip);
		}

		public void OpenProject(ProjectPreview preview)
		{
			try
			{
				Clip openClip;
				var project = this.library.OpenProject(preview, out openClip);
				if (openClip != null)
				{
					this.EditorScreen(project, openClip);
				}
				else
				{
					this.ClipsScreen(project);
				}
			}
			catch
			{
				this.ShowDialog(ModalDialog.ProjectOpenFail, preview.ProjectName);
			}
		}

		public void ChangeToTrack(Track track, Project project)
		{
			this.TabController.ChangeActiveTrack(track);
			var nonTrackSelections = this.ViewState.SelectedTimelineItems.Where(y => y.Track != track).ToList();
			if (nonTrackSelections.Count > 0)
			{
				this.ViewState.SelectedTimelineItems.ChangesIn.OnNext(new SetDelta(Enumerable.Empty<SelectedTimelineObject>(), nonTrackSelections));
			}
		}

		public void ChangeToTab(EditorTab tab)
		{
			if (this.ScreenType.Current == AppScreenType.EditClip)
			{
				this.TabController.ChangeTab(tab);
			}
		}

		public IValueRead<Tuple<ModalDialog, object>> GetActiveDialog()
		{
			return this.activeDialog;
		}

		public IObservable<Tuple<ModalDialog, object>> ObserveActiveDialog()
		{
			return this.activeDialog;
		}

		public void ShowDialog(ModalDialog dialog, object arg)
		{
			this.activeDialog.Current = Tuple.Create(dialog, arg);
		}

		public void ShowSaveFailDialog()
		{
			if (this.activeDialog.Current.Item1 == ModalDialog.None)
			{
				this.ShowDialog(ModalDialog.SaveFail, null);
			}
		}

		public void DismissSaveFailDialog()
		{
			if (this.activeDialog.Current.Item1 == ModalDialog.SaveFail)
			{
				this.ShowDialog(ModalDialog.None, null);
			}
		}

		public void Undo()
		{
			if (this.CurrentProject != null)
			{
				this.CurrentProject.CommandBuffer.Undo();
			}
		}

		public void Redo()
		{
			if (this.CurrentProject != null)
			{
				this.CurrentProject.CommandBuffer.Redo();
			}
		}

		public void Paste()
		{
			if (this.ScreenType.Current != AppScreenType.EditClip)
			{
				return;
			}
			if (AppInternalClipboard.Data as IEnumerable<DrawingObject> != null)
			{
				var insertedObjects = new List<DrawingObject>();
				foreach (var targetFrame in this.ViewState.SelectedTimelineItems.Select(x => x.Object).OfType<DrawingFrame>())
				{
					var objects = ((IEnumerable<DrawingObject>)AppInternalClipboard.Data).Select(x => x.Copy()).ToList();
					foreach (var item in objects)
					{
						item.StartFrame = targetFrame.Index;
						item.FrameSpan = 1;
					}
					foreach (var item in objects)
					{
						targetFrame.Track.Objects.Add(item);
						insertedObjects.Add(item);
					}
					this.ViewModelMessaging.InvalidateThumb(targetFrame.Track, targetFrame.Index);
				}
				this.DrawingState.ChangeSelection.OnNext(insertedObjects);
			}
			else if (AppInternalClipboard.Data as IEnumerable<MaskShape> != null)
			{
				foreach (var targetFrame in this.ViewState.SelectedTimelineItems.Where(x => x.Object as Frame != null))
				{
					var objects = ((IEnumerable<MaskShape>)AppInternalClipboard.Data).Select(x => x.Clone()).ToList();
					foreach (var item in objects)
					{
						((Frame)targetFrame.Object).MaskShapes.Add(item);
					}
					this.ViewModelMessaging.InvalidateThumb(targetFrame.Track, ((StopMotionTrack)targetFrame.Track).Frames.IndexOf((Frame)targetFrame.Object));
				}
			}
		}
	}
}
