/*
 * Drives periodic saving of the open project with two DispatcherTimers and a mode value that
 * switches between them. In Standard mode the normal timer runs. A failure in Standard mode
 * switches to Retry, which runs the retry timer and shows the save-fail dialog until a save
 * succeeds. A mode can carry a continuation: DoSave uses it so that an action blocked by a failed
 * save runs after a later retry succeeds. Shutdown stops both timers and makes one final save
 * attempt, once.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ICanAnimate2.ReactiveModel;
using System.Windows.Threading;
using System.Windows;
using System.Reactive.Subjects;

namespace ICanAnimate2.Model
{
    public class AutosaveController
    {
        enum AutosaveMode
        {
            Standard = 0,
            Retry = 1
        }

        bool doneFinalSave = false;

        Value<int> consecutiveAutosaveFails = new Value<int>(0);
        Value<string> lastSaveError = new Value<string>("");
        readonly DispatcherTimer autoSaveTimer;
        readonly DispatcherTimer autoSaveRetryTimer;
        readonly ScreenState screenState;
        readonly ProjectsLibrary library;

        /// <summary>
        /// Mode changes are applied by the constructor's subscription, which swaps the running
        /// timer and shows or dismisses the dialog.
        /// </summary>
        Value<Tuple<AutosaveMode, Func<Unit>>> autosaveModeAndContinuation = new Value<Tuple<AutosaveMode, Func<Unit>>>(
            Tuple.Create<AutosaveMode, Func<Unit>>(AutosaveMode.Standard, null));

        public AutosaveController(ScreenState screenState, ProjectsLibrary library)
        {
            this.screenState = screenState;
            this.library = library;

            autoSaveTimer = new DispatcherTimer();
            autoSaveTimer.Interval = ApplicationConstants.AutosaveInterval;
            autoSaveTimer.Tick += autoSaveTimer_Tick;

            autoSaveRetryTimer = new DispatcherTimer();
            autoSaveRetryTimer.Interval = ApplicationConstants.AutosaveRetryInterval;
            autoSaveRetryTimer.Tick += autoSaveRetryTimer_Tick;

            autoSaveTimer.Start();

            autosaveModeAndContinuation.Subscribe(x =>
                {
                    if (x.Item1 == AutosaveMode.Standard)
                    {
                        autoSaveRetryTimer.Stop();
                        autoSaveTimer.Start();
                        screenState.DismissSaveFailDialog();
                    }
                    else
                    {
                        autoSaveTimer.Stop();
                        autoSaveRetryTimer.Start();
                        screenState.ShowSaveFailDialog();
                    }
                });
        }

        public IValueRead<string> CurrentSaveError
        {
            get { return lastSaveError; }
        }

        public IValueRead<int> NumberOfSaveFails
        {
            get { return consecutiveAutosaveFails; }
        }

        void SaveOpenProject()
        {
            // No save happens on the projects screen; exceptions from SaveProject pass to the
            // caller.
            if (screenState.ScreenType.Current != AppScreenType.Projects)
            {
                Project project = screenState.CurrentProject;
                Clip clip = screenState.CurrentClip;
                library.SaveProject(project, clip);
            }
        }

        void autoSaveRetryTimer_Tick(object sender, EventArgs e)
        {
            DoAutoSave();
        }

        void autoSaveTimer_Tick(object sender, EventArgs e)
        {
            DoAutoSave();
        }

        void DoAutoSave()
        {
            try
            {
                SaveOpenProject();

                consecutiveAutosaveFails.Current = 0;
                // Switching to Standard before the continuation runs means an exception from it is
                // caught below as a first failure, which switches back to Retry with a no-op
                // continuation.
                if (autosaveModeAndContinuation.Current.Item1 == AutosaveMode.Retry)
                {
                    var continuation = autosaveModeAndContinuation.Current.Item2;
                    autosaveModeAndContinuation.Current = Tuple.Create<AutosaveMode, Func<Unit>>(
                        AutosaveMode.Standard, null);
                        continuation();
                }
            }
            catch (Exception ex)
            {
                consecutiveAutosaveFails.Current += 1;

                lastSaveError.Current = ex.Message;

                // Only a first failure in Standard mode switches to Retry; further failures raise
                // the count and update the message, keeping any stored continuation.
                if (consecutiveAutosaveFails.Current == 1
                    && autosaveModeAndContinuation.Current.Item1 == AutosaveMode.Standard)
                {
                    autosaveModeAndContinuation.Current = Tuple.Create<AutosaveMode, Func<Unit>>(
                        AutosaveMode.Retry, () => { return Unit.unit; });
                }
            }
        }

        /// <summary>
        /// afterSave runs only if the save succeeds. On failure it becomes the Retry continuation,
        /// replacing any earlier one, and runs after the next successful timed save. An exception
        /// from afterSave itself is caught the same way, so afterSave is stored and run again
        /// later.
        /// </summary>
        public void DoSave(Action afterSave)
        {
            try
            {
                SaveOpenProject();
                afterSave();
            }
            catch (Exception ex)
            {
                consecutiveAutosaveFails.Current = 1; // faster than doing the +1 and allows this to be flagged while dropping things
                lastSaveError.Current = ex.Message;

                autosaveModeAndContinuation.Current = Tuple.Create<AutosaveMode, Func<Unit>>(
                    AutosaveMode.Retry, () =>
                    {
                        afterSave();
                        return Unit.unit;
                    });
            }
        }

        public void DiskIOError()
        {
            // go to a ridiculous amount of failures since we can't be guaranteed an autosave succeeded
            consecutiveAutosaveFails.Current = ApplicationConstants.MaxAutosaveFails;
        }

        /// <summary>
        /// Calls after the first return at once; errors from the final save are swallowed.
        /// </summary>
        public void Shutdown()
        {
            if (doneFinalSave)
                return;

            autoSaveTimer.Stop();
            autoSaveRetryTimer.Stop();

            doneFinalSave = true;

            try
            {
                SaveOpenProject();
            }
            catch
            {

            }
        }
    }
}
