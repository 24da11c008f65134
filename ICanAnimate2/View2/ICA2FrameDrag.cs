/*
 * Describes frames being dragged: their frame list, source track id and indices, copied to a list
 * so later changes to the given sequence don't alter it.
 */
using ICanAnimate2.Model;
using System.Collections.Generic;
using System.Linq;

namespace ICanAnimate2.View2
{
    public class ICA2FrameDrag
    {
        public LazyFrameList DragSource { get; private set; }

        public int SourceTrackId { get; private set; }

        public IEnumerable<int> FrameIndices { get; private set; }

        public ICA2FrameDrag(LazyFrameList dragSource, int sourceTrackId, IEnumerable<int> indices)
        {
            this.DragSource = dragSource;
            this.SourceTrackId = sourceTrackId;
            this.FrameIndices = indices.ToList();
        }
    }
}
