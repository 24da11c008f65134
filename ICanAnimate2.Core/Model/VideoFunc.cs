/*
 * Projects a video track's clips to id and endTime, where endTime is startTime plus length.
 */
using System.Linq;
using Relational2;

namespace ICanAnimate2.Model
{
   public static partial class VideoFunc
   {
      public static Relation EndTimes(this VideoTrack track)
      {
         return track.Clips.Calculate<dynamic>("endTime", x => x.startTime + x.length)
                           .Select("id", "endTime");
      }
   }
}
