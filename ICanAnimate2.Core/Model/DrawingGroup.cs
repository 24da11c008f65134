using System.Collections.Generic;
using System.Linq;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Drawing objects that move and are selected together. A group can hold other groups; the
    /// track's Groups list holds only the root groups.
    /// </summary>
    public class DrawingGroup
    {
        public DrawingGroup()
        {
            DrawingObjects = new List<DrawingObject>();
            Groups = new List<DrawingGroup>();
        }

        public List<DrawingObject> DrawingObjects { get; private set; }

        public List<DrawingGroup> Groups { get; private set; }

        /// <summary>
        /// The group's own objects, then those of the groups inside it, at any depth.
        /// </summary>
        public IEnumerable<DrawingObject> AllObjects()
        {
            return DrawingObjects.Concat(Groups.SelectMany(x => x.AllObjects()));
        }
    }
}
