/*
 * Builds the titles page for a timeline track. Three commands add a new titles clip at the thumb
 * position: scrolling, centered or subtitles. Each command follows the same order: work out the
 * length, open a command buffer block, make space in the track, allocate an ID, apply a create
 * action paired with a delete action for that ID, and close the block. After the block closes, it
 * selects the new clip and moves the thumb forward six frames. The constructor also picks a
 * property editor that matches the type of the selected clip, if there is one.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using MvvmLib;
using Relational2;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.Model;

namespace ICanAnimate2.ViewModel.Pages 
{
    public class TimelineTitlesPage : ViewModelBase
    {
        private readonly ViewState viewState;

        public FRPViewModel TempChildVM { get { return tempChildVm; }}
        /// <summary>
        /// Every command and constant on this page is registered on this child view model, which is
        /// exposed through TempChildVM.
        /// </summary>
        private readonly FRPViewModel tempChildVm = new FRPViewModel ();       

        public TimelineTitlesPage (Project project, Clip clip, MyTitlesTrack track, int? selectedClipId, 
            AppCommands commands, AppQueries queries, ViewState viewState)
        {
            this.viewState = viewState;

            tempChildVm.RegisterCommand ("AddScrollingTitles").Subscribe (x => {
                // Read before SkipForward moves the thumb, so the clip starts where the user was.
                var insertTime = clip.ThumbPosition.Current;

                // attributes
                double size = 20;
                double speed = 5;
                string font = TitlesDefaults.DefaultFontFamily;
                string characters = "";

                // The length comes from the same size, speed, font and text that CreateScrollUp
                // receives, so the space made matches the clip; size is passed as linesPerScreen
                // and speed as linesPerSecond.
                TimeSpan length = TitlesFunctions.ScrollUpDuration (project, new RTuple (new { linesPerScreen = size, linesPerSecond = speed, fontFamily = font, text = characters }));

                project.CommandBuffer.BeginBlock ();
                track.CreateSpace (insertTime, length);
                // Allocated outside both lambdas, so the create and delete actions refer to the
                // same ID every time they run.
                int newId = MyTitlesTrack.AllocID ();
                project.CommandBuffer.Apply (
                    () => {
                        TitlesFunctions.CreateScrollUp (newId, size, speed, font, characters, insertTime, track, TitlesDefaults.DefaultTextColor);
                    },
                    () => {
                        TitlesFunctions.Delete (newId, track);
                    });
                project.CommandBuffer.EndBlock ();

                // Selection and the thumb move happen after EndBlock, so they sit outside the
                // command block.
                SelectClip (project, track, newId);
                SkipForward (project, clip, 6);
            });


            tempChildVm.RegisterCommand ("AddCenteredTitles").Subscribe (x => {
                var insertTime = clip.ThumbPosition.Current;

                TimeSpan length = CenteredTitlesDefaults.DefaultDuration; // duration doesn't depend on other params, that's why imitate addscrollingtitles here

                project.CommandBuffer.BeginBlock ();

                track.CreateSpace (insertTime, length);

                int newId = MyTitlesTrack.AllocID ();
                project.CommandBuffer.Apply (
                    () => {
                       TitlesFunctions.CreateCentered(newId, insertTime, track);
                    },
                    () => {
                        TitlesFunctions.Delete (newId, track);
                    });
                project.CommandBuffer.EndBlock ();

                SelectClip (project, track, newId);
                SkipForward (project, clip, 6);
            });


            tempChildVm.RegisterCommand ("AddSubtitles").Subscribe (x => {
                var insertTime = clip.ThumbPosition.Current;

                TimeSpan length = CenteredTitlesDefaults.DefaultDuration; // duration doesn't depend on other params, that's why imitate addscrollingtitles here

                project.CommandBuffer.BeginBlock ();

                track.CreateSpace (insertTime, length);

                int newId = MyTitlesTrack.AllocID ();
                project.CommandBuffer.Apply (
                    () => {
                        TitlesFunctions.CreateSubtitles (newId, insertTime, track);
                    },
                    () => {
                        TitlesFunctions.Delete (newId, track);
                    });
                project.CommandBuffer.EndBlock ();

                SelectClip (project, track, newId);
                SkipForward (project, clip, 6);
            });


            object selectedProperties = null;
            // If the lookup finds no row or an unlisted type, selectedProperties stays null;
            // ClipEditor is then null while SelectedClipVisibility is still Visible.
            if (selectedClipId != null) {
                var selectedType = track.Clips
                    .Where (x => x.id == selectedClipId.Value)
                    .Select ("type")
                    .FirstCellOrDefault<TitlesClipType> ();
                if (selectedType == TitlesClipType.ScrollUp) {
                    selectedProperties = new ScrollingProperties (track, (int)selectedClipId, commands);
                }
                else if (selectedType == TitlesClipType.Centered) {
                    selectedProperties = new CenteredProperties (track, (int)selectedClipId, commands);
                }
                else if (selectedType == TitlesClipType.Subtitles) {
                    selectedProperties = new SubtitlesProperties (track, (int)selectedClipId, commands);
                }
            }

            tempChildVm.RegisterConstant ("SelectedClipVisibility", selectedClipId != null ? Visibility.Visible : Visibility.Collapsed);
            tempChildVm.RegisterConstant ("ClipEditor", selectedProperties); 
        }


        private void SkipForward (Project project, Clip clip, int nFrames) 
        {
            // For example, at 12 frames per second six frames is half a second.
            var skipDuration = clip.DurationOfFrames (nFrames);
            clip.ThumbPosition.Current += skipDuration;
        }

        private void SelectClip (Project project, Track track, int id)
        {
            // The selection is keyed by the id column only; the new single-item set and the
            // current selection are both passed to SetDelta.
            SelectedTimelineObject selected = new SelectedTimelineObject (track, RTuple.MakeSingle ("id", id)); 
            viewState.ApplySelectionChange (new SetDelta (new [] { selected }, viewState.SelectedTimelineItems), track);
        }


    }
}
