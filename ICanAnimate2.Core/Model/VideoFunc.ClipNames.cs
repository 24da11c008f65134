/*
 * Adds a "name" column holding the file name of each clip resource's absolute path.
 */
using Relational2;

namespace ICanAnimate2.Model
{
   public static partial class VideoFunc
   {
      public static Relation ClipNames(Relation clips)
      {
         return clips.Calculate<string>
            ("name", x =>
               System.IO.Path.GetFileName(x.resource.AbsolutePath));
      }
   }
}
