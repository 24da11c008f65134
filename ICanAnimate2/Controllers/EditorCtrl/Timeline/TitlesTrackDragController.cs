/*
 * Lets title clips be dragged along a titles track and dropped back onto it. StartDrag reads the
 * clip id from the element's Tag, copies the clip's data into a DraggedTitlesItem and deletes the
 * clip from the track for as long as the drag lasts. DragOver turns the mouse X position into a
 * start time using pixels per second, snaps it to free space and stores it on the item for the
 * drop adorner. Drop works out the time again, makes room and reinserts the clip, then selects it.
 */
namespace ICanAnimate2.Controllers.EditorCtrl.Timeline
{
    using System;
    using System.Windows;
    using DragDrop;
    using GongSolutions.Wpf.DragDrop;
    using ICanAnimate2.Model;
    using ICanAnimate2.ReactiveModel;
    using Relational2;

    public class TitlesTrackDragController : IDragSource, IDropTarget
    {
        private readonly MyTitlesTrack track;
        private readonly Project project;
        private readonly Value<double> pps;
        private readonly ViewState viewState;

        public TitlesTrackDragController(MyTitlesTrack track, Project project, Value<double> pps, ViewState viewState)
        {
            this.track = track;
            this.project = project;
            this.pps = pps;
            this.viewState = viewState;
        }

        public void StartDrag(DragInfo dragInfo)
        {
            var el = (FrameworkElement)dragInfo.SourceItem;
            int clipId = (int)el.Tag;

            var tuple = TitlesFunctions.GetDataTuple(clipId, track);

            var item = new DraggedTitlesItem(
                clipId: clipId,
                mouseDragXOffset: dragInfo.ItemDragStartPosition.X,
                track: track,
                clipTuple: tuple,
                project: project);

            dragInfo.Data = item;
            dragInfo.Effects = DragDropEffects.Move;

            // remove the clip for as long as it's being dragged
            var initialStartTime = item.StartTime;
            // The undo action puts the clip back at the start time it had before the drag, with
            // its copied data.
            project.CommandBuffer.Apply(() => TitlesFunctions.Delete(clipId, track), () =>
                {
                    track.Clips.Insert(new { id = item.clipId, type = item.type, startTime = initialStartTime });
                    TitlesFunctions.InsertDataTuple(item.type, item.ClipTuple, track);
                });
        }

        public void Drop(DropInfo dropInfo)
        {
            var move = (DraggedTitlesItem)dropInfo.Data;

            // The grab offset is taken off so the clip's left edge follows the mouse: X 250,
            // offset 50 and 100 pixels per second give 2 seconds.
            var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - move.MouseDragXOffset) / pps.Current);
            startTime = track.GetFirstFreeSpace(startTime);

            // The clip left the track when the drag started, so its duration is the one taken
            // then.
            var duration = move.duration;

            project.CommandBuffer.AppendBlock();

            // Room is made for the clip's length before the insert, inside the same block as the
            // insert.
            track.CreateSpace(startTime, duration);

            project.CommandBuffer.Apply(() =>
                {
                    track.Clips.Insert(new { id = move.clipId, type = move.type, startTime = startTime });
                    TitlesFunctions.InsertDataTuple(move.type, move.ClipTuple, track);
                }, () => TitlesFunctions.Delete(move.clipId, track));

            project.CommandBuffer.EndBlock();

            // The dropped clip is selected by a one-field tuple holding its id.
            viewState.ApplySelectionChange(SetDelta.SingleAdded(new SelectedTimelineObject(track, RTuple.MakeSingle("id", move.clipId))), track);
        }

        public void DragOver(DropInfo dropInfo)
        {
            if (dropInfo.Data is DraggedTitlesItem)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = typeof(TitlesDropAdorner);

                var titleMove = (DraggedTitlesItem)dropInfo.Data;
                titleMove.SetPps(pps.Current);

                var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - titleMove.MouseDragXOffset) / pps.Current);
                var snappedStartTime = track.GetFirstFreeSpace(startTime);
                titleMove.SetStartTime(snappedStartTime);
            }
            else
            {
                // Any other drag data is refused on this track.
                dropInfo.Effects = DragDropEffects.None;
            }
        }
    }
}
