/*
 * Creates and holds the audio objects: one controller, a capture module built on that controller
 * and the logger, and an audio summary cache.
 */
using AudioLib;
using ICanAnimate2.CaptureNew;
using ICanAnimate2.Logging;

namespace ICanAnimate2.Model
{
    public class MediaAudio
    {
        public AudioController AudioController { get; private set; }
        public AudioCaptureModule AudioCaptureModule { get; private set; }
        public AudioSummaryCache AudioSummaryCache { get; private set; }

        public MediaAudio(ILogger logger)
        {
            AudioController = new AudioController();
            AudioCaptureModule = new AudioCaptureModule(AudioController, logger);
            AudioSummaryCache = new AudioSummaryCache();
        }
    }
}
