/*
 * An immutable drag payload for a library audio source, carrying the source's index and its
 * duration.
 */
using System;

namespace ICanAnimate2.View2.Tracks
{
	public class AudioLibraryDragData
	{
		public AudioLibraryDragData(int audioSourceIndex, TimeSpan duration)
		{
			AudioSourceIndex = audioSourceIndex;
			Duration = duration;
		}

		public int AudioSourceIndex { get; private set; }

		public TimeSpan Duration { get; private set; }
	}
}
