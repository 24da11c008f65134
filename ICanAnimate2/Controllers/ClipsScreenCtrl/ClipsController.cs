/*
 * Runs the clip screen of a project: a clip list that can be reordered by dragging, a scrub
 * slider, a preview player, and buttons to create, rename, edit and delete clips. The constructor
 * wires everything, and each subscription is tied to the lifetime token. The shared state is
 * timelineThumbPosition. The slider, the 30 ms playback poll, the skip buttons, clip selection and
 * deletion all write it, and the frame provider re-renders the preview whenever it changes.
 * PlaybackModel tracks play time by the wall clock, ClipsDragController turns drops into pairs of
 * undoable commands, and TransitionContainer is the item type of the transition combo box.
 */
using GongSolutions.Wpf.DragDrop;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.ViewModel;
using ICanAnimate2.WpfHelpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using XamlTranslate;

namespace ICanAnimate2.Controllers.ClipsScreenCtrl
{
    public class ClipsController
    {
        /// <summary>
        /// Nothing is unhooked by the controller itself; cancelling lifetime is what detaches the
        /// handlers registered here.
        /// </summary>
        public ClipsController(System.Threading.CancellationToken lifetime, View.ProjectClipsView view, Project project, ApplicationModel appModel, AppCommands commands, AppQueries queries)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            var playback = new PlaybackModel();
            // A stop message from elsewhere ends the current session, which runs that session's
            // continuation and so resets the play button, audio and thumb.
            appModel.ScreenState.ViewModelMessaging.StopPlayback.Subscribe(_ => playback.Stop(), lifetime);
            
            //Init clip list drop target
            var clipsDragController = new ClipsDragController(project);
            // Drops onto the list go to ClipsDragController, which reorders project.Clips rather
            // than the list items directly, and the list also acts as the drag source.
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(view.clipsList, clipsDragController);
            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(view.clipsList, true);
            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(view.clipsList, true);

            // Delete and Backspace both go through the confirmation in DeleteSelected, the same
            // path as the delete button.
            WpfEventObserver.KeyDown(lifetime, view, args => { 
                if (args.Key == Key.Delete || args.Key == Key.Back) { 
                    DeleteSelected(); 
                } 
            });

            // Converts the position into a fraction of the project's total length; for example, 2
            // s into an 8 s project sets the slider to 0.25. Math.Max keeps the divisor at one
            // tick or more, so an empty project gives 0 instead of dividing by zero.
            timelineThumbPosition.LatestValue(lifetime, (TimeSpan value) => view.scrubSlider.Value = (value.Ticks / (double)Math.Max(1,ProjectFunc.GetTotalDuration(project).Ticks)));
            // This is the reverse mapping: the slider value times the total length in ticks,
            // truncated to whole ticks. For example, 0.5 of 8 s gives 4 s.
            BindingListener.WhenChanged(lifetime, view.scrubSlider, RangeBase.ValueProperty, (double value) => timelineThumbPosition.Current = TimeSpan.FromTicks((long)(ProjectFunc.GetTotalDuration(project).Ticks * value)));


            // Playback has no tick events of its own, so this poll is what advances the thumb
            // while a session is active.
            SimpleTimers.Every(lifetime, TimeSpan.FromMilliseconds(30), false, () =>
            {
                TimeSpan? currentOffset = playback.GetCurrentOffset();
                if (currentOffset != null)
                {
                    TimeSpan offset = currentOffset.Value;
                    // Offsets of zero or less are not written to the position.
                    if (offset > TimeSpan.Zero)
                    {
                        timelineThumbPosition.Current = offset;
                    }

                    // On reaching or passing the end, Stop runs the session continuation, which
                    // returns the thumb to the point where playback began.
                    if (offset >= ProjectFunc.GetTotalDuration(project))
                    {
                        playback.Stop();
                    }
                }
            });

            BindingListener.WhenChanged(lifetime, view.playButton, ToggleButton.IsCheckedProperty, (bool isChecked) => {

                if (isChecked)
                {
                    // The start offset is captured here so the continuation can put the thumb back
                    // once playback ends.
                    TimeSpan startOffset = timelineThumbPosition.Current;
                    IDisposable audioHandle = AudioPlayback.PlayProjectAudio(project, timelineThumbPosition.Current);
                    // The continuation runs when the session is stopped. It releases the audio
                    // started on the previous line, unchecks the button and restores the thumb.
                    playback.Play(startOffset, ()=>{ 
                        audioHandle.Dispose();
                        view.playButton.IsChecked = false;
                        timelineThumbPosition.Current = startOffset;
                    });
                }
                else
                {
                    playback.Stop();
                }
            });

            WpfEventObserver.ButtonClick(lifetime, view.skipToStartButton, () => timelineThumbPosition.Current = TimeSpan.Zero);
            WpfEventObserver.ButtonClick(lifetime, view.skipToEndButton, () => timelineThumbPosition.Current = ProjectFunc.GetTotalDuration(project));

            // Init player surface
            var imageProvider = new ConcreteLazyFrameProvider((System.Drawing.Bitmap buffer) =>
            {
                appModel.MediaRendering.RenderController.RenderProjectFrame(buffer, project, timelineThumbPosition.Current, FrameQuality.Preview, false);
            });
            // Every change of position invalidates the provider, so the view requests a new frame.
            timelineThumbPosition.Listen(lifetime, imageProvider.Invalidate);
            view.frameView.Source = imageProvider;

            // A new container is built instead of searching the combo items. Because
            // TransitionContainer.Equals compares both type and language, it matches the existing
            // item for the same language.
            Action refreshTransition = () =>
            {
                if (SelectedClip != null)
                {
                    view.clipTransition.SelectedItem = new TransitionContainer(SelectedClip.IntroTransition.Current, appModel.ScreenState.ViewState.CurUILanguage.Current);
                }
            };

            // One ClipThumbViewModel is created per clip and kept in step with project.Clips. The
            // list items are therefore view models, and selection code casts back to
            // ClipThumbViewModel to reach the clip.
            ObservableCollectionBinding.Bind<Clip, ClipThumbViewModel>(lifetime, project.Clips, view.clipsList.Items, (Clip clip) => { return new ClipThumbViewModel(clip, project, queries, appModel); });

            // The clip controls are shown only while something is selected, and selecting a clip
            // moves the thumb to that clip's start time.
            BindingListener.TrackValue(lifetime, view.clipsList, Selector.SelectedItemProperty, (ClipThumbViewModel selected) =>
            {
                view.clipControlsContainer.Visibility = view.clipsList.SelectedItem != null ? Visibility.Visible : Visibility.Hidden;
                if (SelectedClip != null)
                {
                    timelineThumbPosition.Current = ProjectFunc.GetClipStartTime(project, SelectedClip);
                    refreshTransition();
                }
            });

            // Each UI language change rebuilds one item per TransitionType value, labelled for the
            // new language. refreshTransition then reselects the clip's transition among the new
            // items, because equality includes the language.
            appModel.ScreenState.ViewState.CurUILanguage.Listen(lifetime, () =>
            {
                view.clipTransition.Items.Clear();
                foreach (TransitionType transitionType in Enum.GetValues(typeof(TransitionType)))
                {
                    view.clipTransition.Items.Add(new TransitionContainer(transitionType, appModel.ScreenState.ViewState.CurUILanguage.Current));
                }
                refreshTransition();
            });

            // A null selection, such as the one left while the items are being cleared and
            // rebuilt, is not written to the clip.
            BindingListener.TrackValue(lifetime, view.clipTransition, Selector.SelectedItemProperty, (TransitionContainer value) =>
            {
                if (SelectedClip != null && value != null)
                {
                    SelectedClip.SetIntroTransition(value.TransitionType);
                }
            });

            view.newClipButton.WhenClicked(lifetime, () =>
            {
                Clip newClip = project.CreateClip();
                // FirstOrDefault finds the new clip's view model only if the collection binding
                // has already added it; otherwise the selection becomes null.
                view.clipsList.SelectedItem = view.clipsList.Items.Cast<ClipThumbViewModel>().FirstOrDefault(x => x.Clip == newClip);
            });

            view.editClipButton.WhenClicked(lifetime, () =>
            {
                if (SelectedClip != null)
                {
                    appModel.ScreenState.OpenClip(SelectedClip);
                }
            });

            view.renameClipButton.WhenClicked(lifetime, () => 
            {
                if (view.clipsList.SelectedItem != null)
                { 
                    (view.clipsList.SelectedItem as ClipThumbViewModel).StartEditing(); 
                }
            });

            view.deleteClipButton.WhenClicked(lifetime, () => DeleteSelected());
        }

        /// <summary>
        /// This is read fresh from the list selection each time and is null when nothing is
        /// selected.
        /// </summary>
        private Clip SelectedClip
        {
            get
            {
                if (view.clipsList.SelectedItem != null)
                {
                    return (view.clipsList.SelectedItem as ClipThumbViewModel).Clip;
                }
                return null;
            }
        }

        /// <summary>
        /// After a confirmed delete, the first remaining clip is selected, which also moves the
        /// thumb to its start. With no clips left, the thumb resets to zero.
        /// </summary>
        private void DeleteSelected()
        {
            if (SelectedClip != null)
            {
                if (MessageBox.Show("Are you sure you want to delete this clip?", "Confirm delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // SelectedClip is read again after the modal dialog closes, so it reflects the
                    // selection at that moment.
                    project.DeleteClip(SelectedClip);
                    if (view.clipsList.Items.Count > 0)
                    {
                        view.clipsList.SelectedItem = view.clipsList.Items[0];
                    }
                    else
                    {
                        timelineThumbPosition.Current = TimeSpan.Zero;
                    }
                }
            }
        }

        private System.Threading.CancellationToken lifetime;
        private View.ProjectClipsView view;
        private Project project;
        private ApplicationModel appModel;
        private AppCommands commands;
        private AppQueries queries;
        /// <summary>
        /// This is the position in the project timeline that the slider, player, preview and
        /// selection share. It starts at zero.
        /// </summary>
        private Value<TimeSpan> timelineThumbPosition = new Value<TimeSpan>(TimeSpan.Zero);
    }

    /// <summary>
    /// Tracks at most one playback session. The position is computed from elapsed UTC time rather
    /// than counted frames.
    /// </summary>
    public class PlaybackModel
    {
        public PlaybackModel()
        {
        }

        public bool IsPlaying 
        {
            get
            {
                return currentSession != null;
            }
        }

        /// <summary>
        /// Returns the current offset in the playback, based on the total time passed.
        /// Returns null if nothing is being played.
        /// </summary>
        public TimeSpan? GetCurrentOffset()
        {
            if (!IsPlaying)
            {
                return null;
            }

            DateTime utcNow = DateTime.UtcNow;

            TimeSpan offsetWhenStarted = currentSession.OffsetWhenStarted;
            DateTime timeWhenStarted = currentSession.TimeWhenStarted;
            // The position is the start offset plus the time elapsed since the start; for example,
            // starting at 5 s and 1.5 s ago gives 6.5 s. Using UTC keeps local-time changes such
            // as daylight saving out of the result.
            return offsetWhenStarted + (utcNow - timeWhenStarted);
        }

        public void Play(TimeSpan offsetWhenStarted, Action whenStopped)
        {
            if (whenStopped == null) { throw new ArgumentNullException("whenStopped"); }

            // Starting while already playing stops the old session first, so its continuation runs
            // before the new session begins.
            if (currentSession != null)
            {
                Stop();
            }

            currentSession = new PlaybackSession(offsetWhenStarted, DateTime.UtcNow, whenStopped);
        }

        /// <summary>
        /// currentSession is cleared only after the continuation returns, so IsPlaying is still
        /// true while the continuation runs. With no session, the call does nothing.
        /// </summary>
        public void Stop()
        {
            if (currentSession != null)
            {
                currentSession.Continuation();
            }

            currentSession = null;
        }

        /// <summary>
        /// Holds the fixed start point of one session and the action to run when it stops.
        /// </summary>
        private class PlaybackSession
        {
            public readonly TimeSpan OffsetWhenStarted;
            public readonly DateTime TimeWhenStarted;
            public readonly Action Continuation;

            /// <param name="timeWhenStarted">The time at which the session was started, in UTC</param>
            public PlaybackSession(TimeSpan offsetWhenStarted, DateTime timeWhenStarted, Action continuation)
            {
                // UTC is required because GetCurrentOffset subtracts this value from
                // DateTime.UtcNow; Play always passes UtcNow.
                if (timeWhenStarted.Kind != DateTimeKind.Utc) 
                { 
                    throw new ArgumentException("timeWhenStarted must be a UTC time"); 
                }

                this.OffsetWhenStarted = offsetWhenStarted;
                this.TimeWhenStarted = timeWhenStarted;
                this.Continuation = continuation;
            }
        }

        private PlaybackSession currentSession;
    }

    /// <summary>
    /// Item for the transition combo box. It pairs a transition type with the UI language it was
    /// created for, and the combo shows its translated ToString.
    /// </summary>
    public class TransitionContainer
    {
        System.Globalization.CultureInfo uiLanguage;

        public TransitionType TransitionType
        {
            get;
            private set;
        }

        public TransitionContainer(TransitionType transitionType, System.Globalization.CultureInfo uiLanguage)
        {
            TransitionType = transitionType;
            this.uiLanguage = uiLanguage;
        }

        /// <summary>
        /// Equality by value on type and language lets a freshly built container select the
        /// matching existing combo item. object.Equals treats two null languages as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is TransitionContainer)
            {
                bool languageEqual = object.Equals(((TransitionContainer)obj).uiLanguage, this.uiLanguage);
                return (((TransitionContainer)obj).TransitionType.Equals(this.TransitionType) && languageEqual);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // A null language hashes to 0, which stays consistent with Equals treating two null
            // languages as equal.
            int langHash = (uiLanguage == null) ? 0 : uiLanguage.GetHashCode();
            return TransitionType.GetHashCode() ^ langHash;
        }

        public override string ToString()
        {
            // The label comes from TranslationManager's own current language; the stored
            // uiLanguage is not passed in, and serves only for equality.
            switch (TransitionType)
            {
                case TransitionType.None:
                    return TranslationManager.TranslateString("TransitionTypeNone");
                case TransitionType.Crossfade:
                    return TranslationManager.TranslateString("TransitionTypeCrossfade");
                case TransitionType.WipeLeftToRight:
                    return TranslationManager.TranslateString("TransitionTypeWipeLeftToRight");
                case TransitionType.WipeRightToLeft:
                    return TranslationManager.TranslateString("TransitionTypeWipeRightToLeft");
            }
            // Any transition type not listed above gets an empty label.
            return "";
        }
    }

    /// <summary>
    /// Accepts only ClipThumbViewModel drags, shows an insert marker for them, and applies each
    /// move to project.Clips through the undoable command buffer.
    /// </summary>
    public class ClipsDragController : IDropTarget
    {
        private Project project;

        public ClipsDragController(Project project)
        {
            this.project = project;
        }

        public void DragOver(DropInfo dropInfo)
        {
            if (dropInfo.Data is ClipThumbViewModel)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        public void Drop(DropInfo dropInfo)
        {
            // The cast assumes the data is a ClipThumbViewModel, the only kind DragOver accepts.
            var viewModel = (ClipThumbViewModel)dropInfo.Data;
            int oldIndex = project.Clips.IndexOf(viewModel.Clip);
            // InsertIndex is a gap position counted before removal: gap 0 lies before the first
            // item, and gap n lies after the last of n items.
            int newIndex = dropInfo.InsertIndex;

            //Ignore non-moves
            if (newIndex == oldIndex || newIndex == oldIndex + 1)
            {
                return;
            }

            //Decrement because it will be entering the slot before
            if (newIndex > oldIndex)
            {
                newIndex -= 1;
            }

            // The removal and the insertion are recorded in one block, so together they form a
            // single step in the command buffer.
            project.CommandBuffer.BeginBlock();

            project.CommandBuffer.Apply(new DelegateCommand(
                () =>
                {
                    project.Clips.Remove(viewModel.Clip);
                },
                () =>
                {
                    // Undoing the removal puts the clip back at its original index.
                    project.Clips.Insert(oldIndex, viewModel.Clip);
                }
            ));

            project.CommandBuffer.Apply(new DelegateCommand(
                () =>
                {
                    project.Clips.Insert(newIndex, viewModel.Clip);
                },
                () =>
                {
                    project.Clips.Remove(viewModel.Clip);
                }
            ));

            project.CommandBuffer.EndBlock();
        }
    }

    /// <summary>
    /// Adapts a render callback to ILazyFrameProvider. Invalidate raises Invalidated so the view
    /// asks again, and GetImage fills the caller's bitmap. Without a callback, the buffer is left
    /// as it was.
    /// </summary>
    class ConcreteLazyFrameProvider : View.ILazyFrameProvider
    {
        Action<Bitmap> getImageFunc { get; set; }

        public event EventHandler Invalidated;

        public ConcreteLazyFrameProvider(Action<Bitmap> getImageFunc)
        {
            this.getImageFunc = getImageFunc;
        }

        public void Invalidate()
        {
            if (Invalidated != null)
            {
                // The event is raised with null arguments, so handlers must not read them.
                Invalidated(this, null);
            }
        }

        public void GetImage(Bitmap buffer)
        {
            if (getImageFunc != null)
            {
                getImageFunc(buffer);
            }
        }
    }
}
