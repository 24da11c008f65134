/*
 * Snapshots a timeline clip during a drag, with one class for titles clips and one for video
 * clips. Each reads the clip's start time and length from its track's clips by id when it is
 * constructed. During the drag, callers update the start time and the pixels-per-second scale
 * through setters. DisplayPosition and DisplayWidth turn those seconds into pixels for the drop
 * adorners. The duration is fixed at construction, so only the position moves while dragging.
 */
using System;
using System.Linq;
using ICanAnimate2.Model;
using Relational2;

namespace ICanAnimate2.Controllers.EditorCtrl.DragDrop
{
    public class DraggedTitlesItem
    {
        private readonly MyTitlesTrack track;
        public readonly int clipId;
        public readonly double MouseDragXOffset;
        /// <summary>
        /// Pixels per second; it stays 0 until SetPps is called, so both display values are 0
        /// before that.
        /// </summary>
        private double pps;

        public readonly TitlesClipType type;
        public readonly TimeSpan duration;

        public TimeSpan StartTime { get; private set; }

        public object ClipTuple { get; private set; }

        public DraggedTitlesItem(int clipId, double mouseDragXOffset, MyTitlesTrack track, object clipTuple, Project project)
        {
            this.track = track;
            this.MouseDragXOffset = mouseDragXOffset;
            this.clipId = clipId;
            this.StartTime =
                track.Clips
                    .Where(x => x.id == clipId)
                    .Select("startTime")
                    .FirstCellOrDefault<TimeSpan>();
            this.type = track.Clips
                .Where(x => x.id == clipId)
                .Select("type")
                .FirstCellOrDefault<TitlesClipType>();
            // Titles durations come from TitlesFunctions with the project, not from a column of
            // the track.
            this.duration = TitlesFunctions.DurationOf(clipId, track, project);
            this.ClipTuple = clipTuple;
        }

        public void SetPps(double pps)
        {
            this.pps = pps;
        }

        public void SetStartTime(TimeSpan startTime)
        {
            this.StartTime = startTime;
        }

        /// <summary>
        /// For example, a StartTime of 2.5 s at 40 pps gives 100 px.
        /// </summary>
        public double DisplayPosition
        {
            get { return StartTime.TotalSeconds * pps; }
        }

        /// <summary>
        /// For example, a duration of 3 s at 40 pps gives a width of 120 px.
        /// </summary>
        public double DisplayWidth
        {
            get { return duration.TotalSeconds * pps; }
        }
    }

    public class DraggedVideoItem
    {
        public readonly VideoTrack track;
        public readonly int clipId;
        public readonly double MouseDragXOffset;
        private double pps;
        public readonly dynamic tuple;
        private TimeSpan duration;

        public TimeSpan StartTime { get; private set; }

        public DraggedVideoItem(int clipId, double mouseDragXOffset, VideoTrack track)
        {
            // First requires that a clip with clipId exists on the track.
            tuple = track.Clips
                .Where(x => x.id == clipId)
                .Tuples
                .First();

            this.track = track;
            this.MouseDragXOffset = mouseDragXOffset;
            this.clipId = clipId;
            this.StartTime =
                track.Clips
                    .Where(x => x.id == clipId)
                    .Select("startTime")
                    .FirstCellOrDefault<TimeSpan>();
            // Video clips take their duration straight from the "length" column.
            this.duration = track.Clips
                .Where(x => x.id == clipId)
                .Select("length")
                .FirstCellOrDefault<TimeSpan>();
        }

        public void SetPps(double pps)
        {
            this.pps = pps;
        }

        public void SetStartTime(TimeSpan startTime)
        {
            this.StartTime = startTime;
        }

        public double DisplayPosition
        {
            get { return StartTime.TotalSeconds * pps; }
        }

        public double DisplayWidth
        {
            get { return duration.TotalSeconds * pps; }
        }
    }
}
