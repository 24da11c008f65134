/*
 * A track whose clips are rows in a table of id, resource, start time, source start and length;
 * its minimum duration is zero at any frame rate.
 */
using System;
using Relational2;

namespace ICanAnimate2.Model
{
   public class VideoTrack : Track
   {
      public readonly Table Clips; // id, resource, startTime, sourceStart, length

      public VideoTrack(int id)
         : base(id) 
      {
         Clips = new Table(new TableDesc()
                     .AddColumn<int>("id")
                     .AddColumn<ProjectResource>("resource")
                     .AddColumn<TimeSpan>("startTime")
                     .AddColumn<TimeSpan>("sourceStart")
                     .AddColumn<TimeSpan>("length"));
      }

      public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
      {
         return TimeSpan.Zero;
      }

      /// <summary>
      /// This counter is separate from Track.AllocId; it starts at 1 and rises by one on each
      /// AllocID call.
      /// </summary>
      private static int nextID = 1;
      public static int AllocID()
      {
         return nextID++;
      }
   }
}
