#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

#endregion

namespace ICanAnimate2.Model
{
	public class StopMotionTrack : Track
	{
		public ObservableCollection<Frame> Frames
		{
			get { return frames; }
		}

		private ObservableCollection<Frame> frames = new ObservableCollection<Frame>();

		public Dictionary<int, int> idToIndex = new Dictionary<int, int>();

		public StopMotionTrack(int id)
			: base(id)
		{
			frames.CollectionChanged += delegate(object s, NotifyCollectionChangedEventArgs e)
			{
				RefreshIdToIndex();
			};
		}

		public void RefreshIdToIndex()
		{
			idToIndex.Clear();
			for (int i = 0; i < frames.Count; i++)
			{
				idToIndex[frames[i].FrameId] = i;
			}
		}

		public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
		{
			return TimeSpan.FromSeconds(frames.Count/fps*frameMultiplier);
		}
	}
}
