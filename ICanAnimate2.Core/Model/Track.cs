/*
 * Abstract base for tracks, each holding an id; AllocId returns increasing ids from a static
 * counter starting at 2.
 */
using System;

namespace ICanAnimate2.Model
{
   public abstract class Track
   {
      public int Id { get; private set; }

      public Track(int id)
      {
         Id = id;
      }

      public abstract TimeSpan GetMinimumDuration(double fps, double frameMultiplier);

      public static int AllocId()
      {
         return nextId++;
      }

      private static int nextId = 2;

   }
}
