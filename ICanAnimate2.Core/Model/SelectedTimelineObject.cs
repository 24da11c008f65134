using System;
using System.Linq;

namespace ICanAnimate2.Model
{
	/// <summary>
	/// Defines an object that is selected in the timeline.
	/// This is composed of a track, and an object within that track.
	/// An object may be a frame, or a uielement.
	/// </summary>
	public class SelectedTimelineObject
	{
		/// <summary>
		/// Defines the track this object originates from.
		/// </summary>
		public Track Track { get; private set; }
		/// <summary>
		/// Defines the object being tracked.
		/// </summary>
		public object Object { get; private set; }

		public SelectedTimelineObject(Track track, object obj)
		{
			this.Track = track;
			this.Object = obj;
		}

		/// <summary>
		/// Equality is by value, so the selection set treats two wrappers of the same track and
		/// object as one item.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SelectedTimelineObject))
				return false;

			var other = (SelectedTimelineObject)obj;
			// Track and Object must not be null, or Equals and GetHashCode throw.
			return Track.Equals(other.Track) && Object.Equals(other.Object);
		}

		public override int GetHashCode()
		{
			return Track.GetHashCode() ^ Object.GetHashCode();
		}
	}
}
