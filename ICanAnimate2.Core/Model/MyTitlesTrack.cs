using System;
using System.Linq;
using System.Windows.Media;
using Relational2;

namespace ICanAnimate2.Model
{
   /// <summary>
   /// A track of titles. Clips places each title on the track; its text and look are in the table
   /// of its type, under the same id. TitlesFunctions creates, measures and deletes the titles.
   /// </summary>
   public class MyTitlesTrack : Track
   {
      public readonly Table Clips; // id, type, startTime
      public readonly Table ScrollUpTable; // id, linesPerScreen, linesPerSecond, fontFamily, text, textColor
      public readonly Table CenteredTable; // id, text, duration, fontFamily, fontHeight, textColor
      public readonly Table SubtitlesTable; // id, text, duration, fontFamily, fontHeight, textColor

      private readonly Project project;

      public MyTitlesTrack(int id, Project project)
         : base(id)
      {
         this.project = project;
         Clips = new Table(new TableDesc()
                     .AddColumn<int>("id")
                     .AddColumn<TitlesClipType>("type")
                     .AddColumn<TimeSpan>("startTime"));
         ScrollUpTable = new Table(new TableDesc()
                     .AddColumn<int>("id")
                     .AddColumn<double>("linesPerScreen")
                     .AddColumn<double>("linesPerSecond")
                     .AddColumn<string>("fontFamily")
                     .AddColumn<string>("text")
                     .AddColumn<Color>("textColor"));
         CenteredTable = new Table(TimedTitlesDesc());
         SubtitlesTable = new Table(TimedTitlesDesc());
      }

      private static TableDesc TimedTitlesDesc()
      {
         return new TableDesc()
                     .AddColumn<int>("id")
                     .AddColumn<string>("text")
                     .AddColumn<TimeSpan>("duration")
                     .AddColumn<string>("fontFamily")
                     .AddColumn<double>("fontHeight")
                     .AddColumn<Color>("textColor");
      }

      /// <summary>
      /// Titles tracks impose no minimum length, as video tracks don't. Their extent comes from
      /// TrackDuration instead.
      /// </summary>
      public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
      {
         return TimeSpan.Zero;
      }

      /// <summary>
      /// Negative times are clamped to zero. If titles cover the time, the answer is the latest of
      /// their end times; only one step is taken, so that end may still fall inside another title.
      /// </summary>
      public TimeSpan GetFirstFreeSpace(TimeSpan desiredTime)
      {
         if (desiredTime < TimeSpan.Zero)
         {
            desiredTime = TimeSpan.Zero;
         }
         var coveringEnds = this.EndTimes(project).Join(Clips)
                              .Where(x => x.startTime <= desiredTime && x.endTime > desiredTime)
                              .Tuples.Select(x => (TimeSpan)x.Get("endTime")).ToList();
         return coveringEnds.Count > 0 ? coveringEnds.Max() : desiredTime;
      }

      /// <summary>
      /// Moves the titles that start at or after the given time later, all by the same amount, so
      /// that the first of them starts no earlier than at + length. The move is one undoable step
      /// in the project's command buffer.
      /// </summary>
      public void CreateSpace(TimeSpan at, TimeSpan length)
      {
         var later = Clips.Where(x => x.startTime >= at).Tuples
                        .Select(x => Tuple.Create((int)x.Get("id"), (TimeSpan)x.Get("startTime"))).ToList();
         if (later.Count == 0)
         {
            return;
         }
         var shift = at + length - later.Min(x => x.Item2);
         if (shift <= TimeSpan.Zero)
         {
            return;
         }
         project.CommandBuffer.Apply(
            () => later.ForEach(x => SetStartTime(x.Item1, x.Item2 + shift)),
            () => later.ForEach(x => SetStartTime(x.Item1, x.Item2)));
      }

      private void SetStartTime(int id, TimeSpan startTime)
      {
         Clips.Update(x => x.id == id, RTuple.MakeSingle("startTime", startTime));
      }

      /// <summary>
      /// This counter is separate from Track.AllocId; one id names a title in Clips and in the
      /// table of its type.
      /// </summary>
      private static int nextID = 1;
      public static int AllocID()
      {
         return nextID++;
      }
   }
}
