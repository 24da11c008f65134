/*
 * Holds the audio clips on one track and the timing rules for placing them. Each clip occupies
 * StartTime up to StartTime plus SourceLength, and the duration helpers use the latest such end.
 * InsertAudioClip first moves the new clip past any clip covering its start, then pushes every
 * clip starting at or after it to the right so that none overlaps it. ObserveDuration recomputes
 * only when the collection raises CollectionChanged, not when a clip's times change.
 */
using System;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Linq;

using AudioLib;

namespace ICanAnimate2.Model
{
    public class AudioTrack : Track
    {
        public AudioTrack(int id)
            : base(id)
        {
        }

        ObservableCollection<AudioClip> audioClips = new ObservableCollection<AudioClip>();

        public ObservableCollection<AudioClip> AudioClips
        {
            get
            {
                return audioClips;
            }
        }

        public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
        {
            if (audioClips.Count == 0)
            {
                return TimeSpan.Zero;
            }
            else
            {
                return audioClips.Select(x => x.StartTime.Current + x.SourceLength.Current).Max();
            }
        }
        
        public IObservable<TimeSpan> ObserveDuration()
        {
            // The single TimeSpan.Zero appended to the ends lets Max work on an empty track, which
            // then yields zero.
            return Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(AudioClips, "CollectionChanged")
                .Prime(null)
                    .Select(eventArgs => AudioClips.Select(x => x.StartTime.Current + x.SourceLength.Current).Concat(Enumerable.Repeat(TimeSpan.Zero, 1)).Max());

        }

        public bool IsTrackEmptyAfter(TimeSpan time)
        {
            return AudioClips.All(x => x.StartTime.Current + x.SourceLength.Current <= time);
        }

        /// <summary>
        /// Negative times clamp to zero. Example: clips at 0–4 s and 3–6 s with a desired time of
        /// 3.5 s: both cover it, so the result is 6 s. idToIgnore lets a clip that is being moved
        /// skip itself.
        /// </summary>
        public TimeSpan GetFirstFreeSpace(TimeSpan desiredTime, int? idToIgnore = null)
        {
            if (desiredTime < TimeSpan.Zero)
            {
                desiredTime = TimeSpan.Zero;
            }
            var validClips = (idToIgnore == null ? 
                AudioClips : 
                AudioClips.Where(x => x.Id != idToIgnore.Value))
                .Where(clip => clip.StartTime.Current <= desiredTime && clip.StartTime.Current + clip.SourceLength.Current > desiredTime);
            
            if (validClips.Count() > 0)
            {
                // Picks the covering clip whose end is latest; its end becomes the result.
                var latestClipEnd = LinqExtensions.Max(validClips,
                    clip => clip.StartTime.Current + clip.SourceLength.Current);
                return latestClipEnd.StartTime.Current + latestClipEnd.SourceLength.Current;
            }
            return desiredTime;
        }

        public void InsertAudioClip(AudioClip clip)
        {
            clip.StartTime.Current = GetFirstFreeSpace(clip.StartTime.Current, null);

            // will an existing clip end up within the new clip(detached or not) and does it also overlap?
            var possiblyAffectedClips = AudioClips.Where(x => x.StartTime.Current >= clip.StartTime.Current);
            
            if (possiblyAffectedClips.Count() > 0)
            {
                var affectedClips = possiblyAffectedClips.Where(y => y.StartTime.Current < clip.StartTime.Current + clip.SourceLength.Current);
                
                if (affectedClips.Count() > 0)
                {
                    var earliestBeginTime = affectedClips.Select(x => x.StartTime.Current).Min();
                    
                    if (earliestBeginTime < clip.StartTime.Current + clip.SourceLength.Current)
                    {
                        // Example: the new clip sits at 2 s for 3 s, ending at 5 s; clips at 4 s
                        // and 8 s give a diff of 1 s and move to 5 s and 9 s. Every later clip
                        // moves by the same amount, so their gaps are kept.
                        var diff = (clip.StartTime.Current + clip.SourceLength.Current) - earliestBeginTime;
                        
                        foreach (var c in possiblyAffectedClips)
                        {
                            c.StartTime.Current += diff;
                        }
                    }
                }
            }

            AudioClips.Add(clip);
        }
    }

    
}
