/*
 * Shares one capture per input device among any number of listeners. The first StartListening
 * for a device opens a mono 16-bit 44.1 kHz WaveIn on it and starts recording; every buffer is
 * handed to each listener together with the capture's format. Disposing the returned handle
 * removes the listener, and the capture stops and closes when its last listener is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;

namespace AudioLib.AudioDevices
{
    public class Devices
    {
        Dictionary<int, DeviceCapture> captures = new Dictionary<int, DeviceCapture>();

        public virtual IDisposable StartListening(int deviceIndex, Action<WaveFormat, WaveInEventArgs> listener)
        {
            DeviceCapture capture;
            if (!captures.TryGetValue(deviceIndex, out capture))
            {
                capture = new DeviceCapture(deviceIndex);
                captures.Add(deviceIndex, capture);
            }
            capture.Listeners.Add(listener);

            return new DelegateDisposable(() =>
            {
                capture.Listeners.Remove(listener);
                if (capture.Listeners.Count == 0)
                {
                    captures.Remove(deviceIndex);
                    capture.Dispose();
                }
            });
        }

        class DeviceCapture : IDisposable
        {
            WaveIn waveIn;
            public List<Action<WaveFormat, WaveInEventArgs>> Listeners = new List<Action<WaveFormat, WaveInEventArgs>>();

            public DeviceCapture(int deviceIndex)
            {
                waveIn = new WaveIn();
                waveIn.DeviceNumber = deviceIndex;
                waveIn.WaveFormat = new WaveFormat(44100, 1);
                waveIn.DataAvailable += (s, e) =>
                {
                    // A copy, so that a listener may stop listening from inside its callback.
                    foreach (var listener in Listeners.ToList())
                    {
                        listener(waveIn.WaveFormat, e);
                    }
                };
                waveIn.StartRecording();
            }

            public void Dispose()
            {
                waveIn.StopRecording();
                waveIn.Dispose();
            }
        }
    }
}
