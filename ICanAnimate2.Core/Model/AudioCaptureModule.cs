using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using AudioLib;
using ICanAnimate2.Logging;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Wraps an audio input device for the views, as CaptureInput wraps a camera; equality and hash
    /// code go by the device.
    /// </summary>
    public class AudioCaptureDevice
    {
        public AudioCaptureDevice(AudioDevice dev)
        {
            Dev = dev;
        }

        public AudioDevice Dev { get; private set; }

        public string ProductName
        {
            get { return Dev.ProductName; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as AudioCaptureDevice;
            return other != null && Dev.Equals(other.Dev);
        }

        public override int GetHashCode()
        {
            return Dev.GetHashCode();
        }
    }

    /// <summary>
    /// Keeps the audio input devices and the one that recordings and the level meter use. The
    /// first device is selected when the module starts and whenever the selected one is unplugged;
    /// with none selected the system's default device (index -1) is used.
    /// </summary>
    public class AudioCaptureModule
    {
        readonly AudioController audioController;
        readonly ILogger logger;
        readonly AudioDeviceEnumerator deviceEnumerator;
        readonly Subject<IEnumerable<AudioDevice>> devices = new Subject<IEnumerable<AudioDevice>>();
        readonly Subject<AudioDevice> selectedDeviceStream = new Subject<AudioDevice>();
        AudioDevice selectedDevice;

        public AudioCaptureModule(AudioController audioController, ILogger logger)
        {
            this.audioController = audioController;
            this.logger = logger;
            deviceEnumerator = new AudioDeviceEnumerator(CancellationToken.None);
            deviceEnumerator.Refreshed.Subscribe(x => DevicesChanged());
            logger.LogInfo("Audio input device count is " + deviceEnumerator.Devices.Count);
            selectedDevice = deviceEnumerator.Devices.FirstOrDefault();
        }

        void DevicesChanged()
        {
            logger.LogInfo("Audio input device count is " + deviceEnumerator.Devices.Count);
            devices.OnNext(deviceEnumerator.Devices);
            // The list holds new instances: the selected device is taken from it when still there.
            int index = SelectedDeviceIndex();
            SetSelectedDevice(index >= 0 ? deviceEnumerator.Devices[index] : deviceEnumerator.Devices.FirstOrDefault());
        }

        public IEnumerable<AudioDevice> CurrentDevices()
        {
            return deviceEnumerator.Devices;
        }

        public void SetSelectedDevice(AudioDevice device)
        {
            selectedDevice = device;
            selectedDeviceStream.OnNext(device);
        }

        /// <summary>
        /// The wave-in device number of the selected device, -1 (the default device) for none.
        /// </summary>
        public int SelectedDeviceIndex()
        {
            return selectedDevice == null ? -1 : deviceEnumerator.Devices.IndexOf(selectedDevice);
        }

        public IObservable<IEnumerable<AudioDevice>> GetDevices()
        {
            return devices.Prime(deviceEnumerator.Devices);
        }

        public IObservable<AudioDevice> GetSelectedDevice()
        {
            return selectedDeviceStream.Prime(selectedDevice);
        }

        /// <summary>
        /// The peak level, 0 to 1, of each buffer from the selected device, listened to while
        /// subscribed; a device that cannot be opened is logged and gives no levels.
        /// </summary>
        public IObservable<double> GetSignalVolume()
        {
            return GetSelectedDevice().Select(x => Observable.Create<double>(observer =>
            {
                try
                {
                    return audioController.ListenForVolumeChanges(SelectedDeviceIndex(), volume => observer.OnNext(volume));
                }
                catch (Exception e)
                {
                    logger.LogException(e);
                    return DelegateDisposable.NullDisposable;
                }
            })).Switch();
        }
    }
}
