/*
 * Lets a track controller follow selection changes for its own track only. Each selection delta is
 * filtered to that track and its objects are cast to T. The callback receives the added items
 * first and the removed items second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Controllers.EditorCtrl.Timeline
{
    public static class SelectionHelpers
    {
        public static void WatchChanges<T>(CancellationToken lifetime, ViewState viewState, Track track, System.Action<IEnumerable<T>, IEnumerable<T>> changes)
        {
            viewState.SelectedTimelineItems.ChangesOut.Subscribe(delta =>
            {
                var filtdelta = delta.Where(x => ((SelectedTimelineObject)x).Track == track);
                var olditems = filtdelta.RemovedItems.OfType<SelectedTimelineObject>().Select(x => (T)x.Object);
                var newitems = filtdelta.AddedItems.OfType<SelectedTimelineObject>().Select(x => (T)x.Object);
                changes(newitems, olditems);

            }, lifetime);
        }
    }
}
