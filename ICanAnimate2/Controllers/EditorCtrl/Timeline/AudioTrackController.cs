/*
 * Keeps an audio track's timeline list box in step with its audio clips and with any recording in
 * progress on that track. Each existing clip gets an item up front. After that, collection changes
 * add items for new clips and remove the item whose Tag matches a removed clip's Id. A recording
 * on this track adds a recording item, and any other recording state removes the items tagged -1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.Model;
using ICanAnimate2.View2.Tracks;
using TimelineLib;
using ICanAnimate2.ReactiveModel;
using System.Collections.Specialized;
using System;


namespace ICanAnimate2.Controllers.EditorCtrl.Timeline
{
    public static class AudioTrackController
    {
        public static void Build(
             CancellationToken lifetime, AudioTrack track,
            AudioTrackViewParts viewParts, int projectId,
             Project project, Clip clip, ApplicationModel appModel, IObservable<double> timelinePixelsPerSecond
            )
        {
            // The initial fill and Add notifications share this, so both build items the same way.
            Action<AudioClip> addClip = audioClip =>
            {
                var audioClipViewParts = BuildAudioTrack.BuildAudioClipView(audioClip.Id, audioClip, timelinePixelsPerSecond, appModel, projectId, project, track.Id, track);
                viewParts.ListBox.Items.Add(audioClipViewParts.ListBoxItem);
            };

            foreach (var audioClip in track.AudioClips) { addClip(audioClip); }

            //watch for new audioclips
            CollectionObserver.Watch(track.AudioClips, lifetime, (change) =>
            {
                // Only Add and Remove are handled; other change kinds leave the list box as it is.
                if (change.Action == NotifyCollectionChangedAction.Add) {
                    foreach (var audioClip in change.NewItems)
                    {
                        addClip((AudioClip)audioClip);
                    }
                }
                if (change.Action == NotifyCollectionChangedAction.Remove) {
                    foreach (var audioClip in change.OldItems)
                    {
                        var removedClip = (AudioClip)audioClip;
                        // Items are matched by a Tag that holds the clip Id. A removed clip with
                        // no matching item is skipped.
                        var toremove = viewParts.ListBox.Items.Cast<FrameworkElement>().FirstOrDefault(x => (int)x.Tag == removedClip.Id);
                        if (toremove != null) { viewParts.ListBox.Items.Remove(toremove); }
                    }
                }                
            });

            //clip that is being recorded
            appModel.Recording.RecordingState.Subscribe(state =>
            {
                // This runs on every recording-state change, so no recording, or a recording on
                // another track, lands in the else branch.
                if (state.HasValue && state.Value.Track.Id == track.Id) {
                    var recordingClip = BuildAudioTrack.BuildAudioRecordingView(timelinePixelsPerSecond, state.Value);
                    viewParts.ListBox.Items.Add(recordingClip.ListBoxItem);
                }
                else {
                    // ToList copies the matches first, since removing items while enumerating the
                    // live Items collection would throw.
                    var itemsToRemove =
                        viewParts.ListBox.Items.OfType<ListBoxItem>().Where(x => (int)x.Tag == -1).ToList();

                    itemsToRemove.ForEach(x=>viewParts.ListBox.Items.Remove(x));
                }
            }, lifetime);          


        }

      
    }
}
