using System.Collections.Generic;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Subjects;

namespace ICanAnimate2.Model
{
    public class DrawingState
    {
        public readonly BehaviorSubject<MaskEditTool> ChangeMaskEditTool = new BehaviorSubject<MaskEditTool>(MaskEditTool.Select);
        public readonly BehaviorSubject<DrawingMode> ChangeDrawingEditTool = new BehaviorSubject<DrawingMode>(DrawingMode.Select);
        public readonly Subject<bool> DrawingGroupsChanged = new Subject<bool>();
        public readonly Value<IEnumerable<DrawingObject>> SelectedDrawingObjects = new Value<IEnumerable<DrawingObject>>(Enumerable.Empty<DrawingObject>());
        public readonly Subject<IEnumerable<DrawingObject>> ChangeSelection = new Subject<IEnumerable<DrawingObject>>();

        public void CopyDrawingObjects(int frame)
        {
            IEnumerable<DrawingObject> selection = SelectedDrawingObjects.Current;
            if (!selection.Any())
                return;
            List<DrawingObject> objects = selection.Select(x => x.Copy()).ToList();
            foreach (var obj in objects)
            {
                DrawingKeyFrame keyFrame = obj.GetKeyFrame(frame);
                obj.KeyFrames.Clear();
                obj.KeyFrames[0] = keyFrame;
            }
            AppInternalClipboard.Data = objects;
        }
    }
}
