namespace ICanAnimate2.Model
{
    /// <summary>
    /// A frame of one clip, by its index in the clip.
    /// </summary>
    public class FrameLocation
    {
        public Clip clip;
        public int frameIndex;
    }

    /// <summary>
    /// What the project shows at one time: a single frame, or two frames mixed by a transition,
    /// where t runs from 0 (all frame1) to 1 (all frame2). A null frame stands for black.
    /// </summary>
    public class FrameComposition
    {
        public bool isInTransition;
        public FrameLocation frame1;
        public FrameLocation frame2;
        public TransitionType transition;
        public double t;
    }
}
