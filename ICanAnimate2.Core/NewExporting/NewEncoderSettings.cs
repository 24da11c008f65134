namespace ICanAnimate2.NewExporting
{
    /// <summary>
    /// What a NewVideoEncoder writes: the output file, the frame size and the frame rate.
    /// </summary>
    public class NewEncoderSettings
    {
        public string OutputFileName;
        public int Width;
        public int Height;
        public int Fps;
    }
}
