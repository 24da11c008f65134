using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ICanAnimate2.Capture;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// The camera and audio input queries: the capture modules' streams, with cameras wrapped as
    /// CaptureInput, formats as CaptureInputFormat and audio devices as AudioCaptureDevice.
    /// </summary>
    public partial class AppQueries
    {
        public IObservable<int> NumVideoDevices()
        {
            return appModel.CaptureModule.GetNumVideoDevices();
        }

        public IObservable<IEnumerable<CaptureInput>> GetCaptureDevices()
        {
            return appModel.CaptureModule.GetDevices().Select(x => x.Select(y => new CaptureInput(y)));
        }

        public IObservable<CaptureInput> GetSelectedCaptureDevice()
        {
            return appModel.CaptureModule.GetCurrentDevice().Select(x => x == null ? null : new CaptureInput(x));
        }

        public IObservable<IEnumerable<CaptureInputFormat>> GetFormats()
        {
            return appModel.CaptureModule.GetFormats().Select(x => x.Select(y => new CaptureInputFormat(y.Width, y.Height, y.Compression)));
        }

        public IObservable<CaptureInputFormat?> GetCurrentFormat()
        {
            return appModel.CaptureModule.GetCurrentFormat().Select(x =>
                x.HasValue ? new CaptureInputFormat(x.Value.Width, x.Value.Height, x.Value.Compression) : (CaptureInputFormat?)null);
        }

        public IObservable<CameraStatus> CameraStatus()
        {
            return appModel.CaptureModule.GetCameraStatus();
        }

        public IObservable<IEnumerable<AudioCaptureDevice>> GetAudioCaptureDevices()
        {
            return appModel.MediaAudio.AudioCaptureModule.GetDevices().Select(x => x.Select(y => new AudioCaptureDevice(y)));
        }

        /// <summary>
        /// Only a selected device is sent; having none leaves the last one shown.
        /// </summary>
        public IObservable<AudioCaptureDevice> GetSelectedAudioDevice()
        {
            return appModel.MediaAudio.AudioCaptureModule.GetSelectedDevice().Where(x => x != null).Select(x => new AudioCaptureDevice(x));
        }

        public IObservable<double> GetAudioSignalVolume()
        {
            return appModel.MediaAudio.AudioCaptureModule.GetSignalVolume();
        }
    }
}
