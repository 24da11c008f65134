using WindowsMediaLib;

namespace ICanAnimate2.NewExporting
{
    /// <summary>
    /// The writer of one export, from WmvEncoding.CreateEncoder to WmvEncoding.Dispose.
    /// </summary>
    public class WmvEncoderState
    {
        public IWMWriter writer;
        public IWMWriterAdvanced writerAdvanced;
    }
}
