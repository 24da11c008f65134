/*
 * Gathers the audio clips placed on audio tracks into MixClip records. It hands them to
 * MixPlayback for live playback, or to PlaybackMixing for a mixed stream that is then converted to
 * 16-bit. GetClipAudio produces every record: it opens each source file, drops files that are
 * missing or fail AudioFileInspector's check, and shifts start times by the given clip start.
 * Project-level methods pass each clip's start in the project, while clip-level methods pass zero
 * so times are relative to the clip. The stream getters return a Tuple whose second item must be
 * disposed to release both the mixer and the converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AudioLib;
using System.IO;
using System.Windows;
using System.Reactive;

namespace ICanAnimate2.Model
{
    public static class AudioPlayback
    {
        public static IDisposable PlayClipAudio(Clip clip, TimeSpan startTime, Project project)
        {
            // The count check returns NullDisposable before any source file is opened when the
            // clip's audio tracks hold no audio clips.
            if (clip.Tracks.OfType<AudioTrack>().Select(x => x.AudioClips.Count).Sum() > 0)
            {
                // ToList opens every source stream before playback begins; times are
                // clip-relative, so startTime is measured from the clip's own start.
                var mixClips = GetClipAudio(clip, TimeSpan.Zero, project).ToList();
                return MixPlayback.Play(mixClips, startTime);
            }
            else
            {
                return DelegateDisposable.NullDisposable;
            }
        }

        public static IDisposable PlayProjectAudio(Project project, TimeSpan startTime)
        {
            IEnumerable<MixClip> audio = GetProjectClips(project);

            return MixPlayback.Play(audio, startTime);
        }

        public static Tuple<Stream, IDisposable> GetClipAudioStream16(Project project, Clip clip)
        {
            var mixer = PlaybackMixing.ConstructMixer(GetClipAudio(clip, TimeSpan.Zero, project));
            // Wave32To16Stream converts the mixer's output to 16-bit; the returned disposable
            // releases the mixer's resources first, then the converter.
            var mixer16 = new NAudio.Wave.Wave32To16Stream(mixer.Item1);
            return new Tuple<Stream, IDisposable>(mixer16,
                new DelegateDisposable(() =>
                {
                    mixer.Item2.Dispose();
                    mixer16.Dispose();
                }));
        }

        public static Tuple<Stream, IDisposable> GetProjectAudioStream16(Project project)
        {
            var mixer = PlaybackMixing.ConstructMixer(GetProjectClips(project));
            var mixer16 = new NAudio.Wave.Wave32To16Stream(mixer.Item1);
            return new Tuple<Stream, IDisposable>(mixer16,
                                                  new DelegateDisposable(() =>
                                                                             {
                                                                                 mixer.Item2.Dispose();
                                                                                 mixer16.Dispose();
                                                                             }));
        }

        /// <summary>
        /// Shifting each clip's audio by that clip's project start time puts all MixClips on one
        /// project timeline; ToList opens every stream at call time rather than on later
        /// enumeration.
        /// </summary>
        static IEnumerable<MixClip> GetProjectClips(Project project)
        {
            return
                project.Clips.Select(x => GetClipAudio(x, project.GetClipStartTime(x), project)).SelectMany(x => x).
                    ToList();
        }

        /// <summary>
        /// Lazy iterator: a stream is opened only when its item is enumerated, and each yielded
        /// MixClip holds its open stream. Example: a clip starting at 10 s with audio placed at 2 s
        /// yields StartTime 12 s.
        /// </summary>
        static IEnumerable<MixClip> GetClipAudio(Clip clip, TimeSpan clipStartTime, Project project)
        {
            foreach (var track in clip.Tracks.OfType<AudioTrack>())
            {
                foreach (var audio in track.AudioClips)
                {
                    if (audio.Source.FileExists())
                    {
                        var stream = audio.Source.OpenStream();
                        if ( ! AudioFileInspector.IsFileReadable(stream, audio.Source.AbsolutePath))
                        {
                            stream.Dispose();
                        }
                        else
                        {
                            yield return new MixClip
                                             {
                                                 Data = stream,
                                                 AudioType = audio.Source.GetAudioType(),
                                                 StartTime = clipStartTime  + audio.StartTime.Current,
                                                 SourceOffset = audio.SourceStart.Current,
                                                 SourceLength = audio.SourceLength.Current,
                                                 Volume = audio.Volume,
                                             };
                        }
                    }
                }
            }
        }
    }
}
