/*
 * An immutable drag payload for moving an audio clip. It carries the clip's id, its duration and
 * the mouse's horizontal offset, all set once in the constructor.
 */
using System;
using wpf = System.Windows.Controls;

namespace ICanAnimate2.View2.Tracks
{
	public class AudioClipDragData
	{
		public AudioClipDragData(
			int audioClipId,
			TimeSpan duration,
			double dragMouseXOffset)
		{
			this.AudioClipId = audioClipId;
			this.Duration = duration;
			this.DragMouseXOffset = dragMouseXOffset;
		}

		public int AudioClipId { get; private set; }

		public TimeSpan Duration { get; private set; }

		public double DragMouseXOffset { get; private set; }
	}


}
