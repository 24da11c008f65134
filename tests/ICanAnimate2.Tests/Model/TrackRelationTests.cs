using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using Relational2;
using Xunit;

namespace ICanAnimate2.Tests.Model
{
    /// <summary>
    /// The relations of video, titles and audio tracks as the timeline and the renderers read
    /// them. Title rows hold a WPF colour, so those run only where PresentationCore loads.
    /// </summary>
    public class TrackRelationTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ica2-tracks-" + Guid.NewGuid().ToString("N"));

        public TrackRelationTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static TimeSpan S(double seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        static bool WpfLoads()
        {
            return Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;
        }

        [Fact]
        public void VideoClipsGetEndTimesAndTheTrackItsDuration()
        {
            var track = new VideoTrack(Track.AllocId());
            var resource = new ProjectResource(null, Path.Combine("ImportedVideo", "walk.avi"));
            track.Clips.Insert(new { id = 1, resource = resource, startTime = S(2), sourceStart = S(0), length = S(3) });
            track.Clips.Insert(new { id = 2, resource = resource, startTime = S(0), sourceStart = S(1), length = S(1.5) });

            var endTimes = track.EndTimes().Tuples.ToDictionary(x => (int)x.Get("id"), x => (TimeSpan)x.Get("endTime"));
            Assert.Equal(S(5), endTimes[1]);
            Assert.Equal(S(1.5), endTimes[2]);
            Assert.Equal(S(5), track.TrackDuration().FirstCellOrDefault<TimeSpan>());
            Assert.Equal("walk.avi", VideoFunc.ClipNames(track.Clips.Where(x => x.id == 2)).Select("name").FirstCellOrDefault<string>());
        }

        [Fact]
        public void AnAudioClipDroppedOnAClipMovesToItsEnd()
        {
            var track = new AudioTrack(Track.AllocId());
            track.AudioClips.Add(new AudioClip(AudioClip.AllocId()) { StartTime = new Value<TimeSpan>(S(1)), SourceStart = new Value<TimeSpan>(S(0)), SourceLength = new Value<TimeSpan>(S(2)) });
            Assert.Equal(S(3), track.GetFirstFreeSpace(S(2)));
            Assert.Equal(S(0.5), track.GetFirstFreeSpace(S(0.5)));
        }

        [SkippableFact]
        public void TitlesOfEachKindGetEndTimesFreeSpaceAndRoomMadeBeforeThem()
        {
            Skip.IfNot(WpfLoads(), "PresentationCore is not available");
            Titles(new Project(folder, 1));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Titles(Project project)
        {
            var track = new MyTitlesTrack(Track.AllocId(), project);
            int scroll = TitlesFunctions.CreateScrollUp(MyTitlesTrack.AllocID(), 20, 5, TitlesDefaults.DefaultFontFamily, "", S(0), track, TitlesDefaults.DefaultTextColor);
            int centered = TitlesFunctions.CreateCentered(MyTitlesTrack.AllocID(), S(10), track);
            int subtitles = TitlesFunctions.CreateSubtitles(MyTitlesTrack.AllocID(), S(20), track);

            Assert.Equal(3, track.Clips.Tuples.Count());
            Assert.Equal(16.0, ((dynamic)TitlesFunctions.GetDataTuple(centered, track)).fontHeight);
            var endTimes = track.EndTimes(project).Tuples.ToDictionary(x => (int)x.Get("id"), x => (TimeSpan)x.Get("endTime"));
            // Empty scrolling text counts as two lines: (2 + 20 lines per screen) / 5 per second.
            Assert.Equal(S(4.4), endTimes[scroll]);
            Assert.Equal(S(15), endTimes[centered]);
            Assert.Equal(S(25), endTimes[subtitles]);
            Assert.Equal(S(25), track.TrackDuration(project).FirstCellOrDefault<TimeSpan>());

            Assert.Equal(S(15), track.GetFirstFreeSpace(S(12)));
            Assert.Equal(S(4.4), track.GetFirstFreeSpace(S(-1)));
            Assert.Equal(S(6), track.GetFirstFreeSpace(S(6)));

            // Room for 3 s at 9 s moves the later titles by 2 s; one undo puts them back.
            track.CreateSpace(S(9), S(3));
            Assert.Equal(S(12), StartOf(track, centered));
            Assert.Equal(S(22), StartOf(track, subtitles));
            project.CommandBuffer.Undo();
            Assert.Equal(S(10), StartOf(track, centered));

            TitlesFunctions.Delete(centered, track);
            Assert.Null(TitlesFunctions.GetDataTuple(centered, track));
            Assert.Equal(2, track.Clips.Tuples.Count());
        }

        static TimeSpan StartOf(MyTitlesTrack track, int id)
        {
            return track.Clips.Where(x => x.id == id).Select("startTime").FirstCellOrDefault<TimeSpan>();
        }
    }
}
