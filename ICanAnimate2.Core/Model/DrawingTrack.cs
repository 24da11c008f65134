using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Linq;

namespace ICanAnimate2.Model
{
    public class DrawingTrack : Track
    {
        private IDisposable lengthSubscription;

        private ObservableCollection<DrawingObject> objects = new ObservableCollection<DrawingObject>();

        public DrawingTrack(int id) : base(id)
        {
            Groups = new List<DrawingGroup>();
            Length = new Value<int>(DrawingDefaults.DefaultLength);
        }

        public Value<int> Length { get; set; }

        public ObservableCollection<DrawingObject> Objects
        {
            get { return objects; }
        }

        public List<DrawingGroup> Groups { get; private set; }

        public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
        {
            return TimeSpan.FromSeconds((Length.Current/fps)*frameMultiplier);
        }

        public DrawingGroup RootGroupOf(DrawingObject drawingObject)
        {
            foreach (DrawingGroup group in Groups)
            {
                if (group.AllObjects().Contains(drawingObject))
                    return group;
            }
            return null;
        }

        // Returns a sequence of all objects that `drawingObject` is grouped with.
        public IEnumerable<DrawingObject> ObjectsGroupedWith(DrawingObject drawingObject)
        {
            var rootGroup = RootGroupOf(drawingObject);
            if (rootGroup == null)
                return Enumerable.Repeat(drawingObject, 1);
            return rootGroup.AllObjects();
        }
    }
}
