/*
 * A track's duration is its latest clip end time, folded from zero, so a track with no clips lasts
 * zero.
 */
using System;
using System.Linq;
using Relational2;

namespace ICanAnimate2.Model
{
   public static partial class VideoFunc
   {
      public static Relation TrackDuration(this VideoTrack track)
      {
         return EndTimes(track)
                  .Aggregate<TimeSpan>("duration", TimeSpan.Zero, (acc, item) => (acc > item.endTime) ? acc : item.endTime);
      }
   }
}
