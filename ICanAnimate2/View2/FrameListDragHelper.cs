/*
 * Makes a LazyFrameList act as both the source and the target of a frame move. When
 * DetectDragStart fires, InitDragHandler starts a move-only drag whose payload is an ICA2FrameDrag
 * holding the list, the track id and the selected indices. InitDropHandler attaches DragOver,
 * DragLeave and Drop handlers. These highlight the nearest gap and report the drop through the
 * delegate. The disposable it returns detaches exactly those three handlers.
 */
using System;
using System.Linq;
using System.Windows;

namespace ICanAnimate2.View2
{
	public static class FrameListDragHelper
	{
		public static IDisposable InitDragHandler(
			LazyFrameList frameList,
			int sourceTrackId)
		{
			return DetectDragStart.Subscribe(frameList, () => {
				// ToList takes a copy of the selection set, so the payload keeps the frames that
				// were selected when the drag began.
				DataObject data = new DataObject(typeof(ICA2FrameDrag), new ICA2FrameDrag(frameList,
					sourceTrackId, frameList.SelectedIndices.ToList()));
				DragDropEffects allowBits = DragDropEffects.Move;
				DragDrop.DoDragDrop(frameList, data, allowBits);
			});
		}

		public static IDisposable InitDropHandler(
			LazyFrameList frameList,
			FrameDragCompletedDelegate handler)
		{
			DragEventHandler dragOver = (s, e) => {
				// Only ICA2FrameDrag payloads move the gap highlight; any other payload is refused
				// with no drop effect.
				if (e.Data.GetData(typeof(ICA2FrameDrag)) != null)
				{
					Point p = e.GetPosition(frameList);
					int i = frameList.GetClosestGap(p.X);
					frameList.DropHighlightIndex = i;
				}
				else
				{
					e.Effects = DragDropEffects.None;
					e.Handled = true;
				}
			};
			DragEventHandler dragLeave = (s, e) => {
				frameList.DropHighlightIndex = null;
			};
			DragEventHandler drop = (s, e) => {

				if (e.Data.GetData(typeof(ICA2FrameDrag)) != null)
				{
					ICA2FrameDrag data = (ICA2FrameDrag)e.Data.GetData(typeof(ICA2FrameDrag));
					Point p = e.GetPosition(frameList);
					int dropIndex = frameList.GetClosestGap(p.X);
					// On the same list, the dragged frames in front of the gap are removed before
					// the insert, so the index shifts left by their count. For example, frames 1
					// and 2 dropped at gap 4 give 4 - 2 = 2. From another list, the gap index is
					// used unchanged.
					int insertIndex = data.DragSource == frameList ? dropIndex - (data.FrameIndices.Where(x => x < dropIndex).Count()) : dropIndex;
					if (handler != null)
					{
						handler(data.SourceTrackId, data.FrameIndices, insertIndex);
					}
				}

				// The highlight is cleared whether or not the payload was a frame drag.
				frameList.DropHighlightIndex = null;
			};
			frameList.AllowDrop = true;
			frameList.DragOver += dragOver;
			frameList.DragLeave += dragLeave;
			frameList.Drop += drop;
			return new DelegateDisposable(() => {
				frameList.DragOver -= dragOver;
				frameList.DragLeave -= dragLeave;
				frameList.Drop -= drop;
			});


		}
	}
}
