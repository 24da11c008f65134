namespace ICanAnimate2.Model
{
    public class DrawingFrame
    {
        public DrawingTrack Track { get; private set; }
        public int Index { get; private set; }

        public DrawingFrame(DrawingTrack track, int index)
        {
            Track = track;
            Index = index;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DrawingFrame))
                return false;
            var other = (DrawingFrame) obj;
            return Track == other.Track && Index == other.Index;
        }

        public override int GetHashCode()
        {
            return Track.GetHashCode() ^ Index.GetHashCode();
        }
    }
}
