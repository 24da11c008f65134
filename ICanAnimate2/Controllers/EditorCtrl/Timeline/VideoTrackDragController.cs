/*
 * Lets timeline clips be dragged within or between video tracks, acting as both drag source and
 * drop target for one track. StartDrag records the clip id, the pointer's offset inside the clip
 * and the source track. DragOver keeps that record's scale and start time current while the
 * pointer moves. Drop removes the clip from its source track, inserts it here at the new start
 * time and selects it.
 */
using System;
using System.Windows;
using ICanAnimate2.Model;
using ICanAnimate2.Controllers.EditorCtrl.DragDrop;
using Relational2;
using GongSolutions.Wpf.DragDrop;
using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Controllers.EditorCtrl.Timeline
{
    public class VideoTrackDragController : IDragSource, IDropTarget
    {
        private readonly VideoTrack track;
        private readonly ViewState viewState;
        /// <summary>
        /// Pixels per second of timeline; it is read afresh on each event, so scale changes during
        /// a drag apply.
        /// </summary>
        private readonly ReactiveModel.Value<double> pps;

        public VideoTrackDragController(VideoTrack track, ViewState viewState, ReactiveModel.Value<double> pps)
        {
            this.track = track;
            this.viewState = viewState;
            this.pps = pps;
        }

        public void StartDrag(GongSolutions.Wpf.DragDrop.DragInfo dragInfo)
        {
            var item = (FrameworkElement)dragInfo.SourceItem;
            var clipId = (int)item.Tag;
            // The pointer offset keeps the clip's left edge, not the pointer, at the computed
            // time.
            dragInfo.Data = new DraggedVideoItem(clipId, dragInfo.ItemDragStartPosition.X, track);
            dragInfo.Effects = DragDropEffects.Move;

            // The clip stays in the track until Drop moves it, so a drag that lands on no track
            // leaves it where it was.
        }

        public void Drop(GongSolutions.Wpf.DragDrop.DropInfo dropInfo)
        {
            var data = (DraggedVideoItem)dropInfo.Data;
            // Example: X 350, offset 50 and 100 pixels per second give 3 seconds.
            var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - data.MouseDragXOffset) / pps.Current);

            // Deleting first means a drop onto the clip's own track leaves a single row with that
            // id.
            data.track.Clips.Delete(x => x.id == data.clipId);
            track.Clips.Insert(new
            {
                id = data.clipId,
                resource = data.tuple.resource,
                startTime = startTime,
                sourceStart = data.tuple.sourceStart,
                length = data.tuple.length
            });

            viewState.ApplySelectionChange(SetDelta.SingleAdded(new SelectedTimelineObject(track, RTuple.MakeSingle("id", data.clipId))), track);
        }

        public void DragOver(GongSolutions.Wpf.DragDrop.DropInfo dropInfo)
        {
            if (dropInfo.Data is DraggedVideoItem)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = typeof(VideoDropAdorner);

                var data = (DraggedVideoItem)dropInfo.Data;
                // Same formula as Drop, so the preview matches where the clip lands.
                data.SetPps(pps.Current);

                var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - data.MouseDragXOffset) / pps.Current);
                data.SetStartTime(startTime);

            }
            else
            {
                // Any other dragged data is refused.
                dropInfo.Effects = DragDropEffects.None;
            }
        }
    }
}
