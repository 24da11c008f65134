/*
 * Keeps a snapshot of the wave-in capture devices and signals subscribers only when that snapshot
 * changes. The constructor takes the first snapshot, then registers Refresh for both arrival and
 * removal notifications until the token is cancelled. Refresh rebuilds the list in device-number
 * order and compares it element by element, so a reordering counts as a change.
 */
using AudioLib.AudioDevices;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;


namespace AudioLib
{
    public class AudioDeviceEnumerator
    {
        private readonly Subject<bool> refreshed = new Subject<bool>();

        public IObservable<bool> Refreshed
        {
            get { return this.refreshed; }
        }

        public void Refresh()
        {
            var devices = new List<AudioDevice>();
            int deviceCount = WaveIn.DeviceCount;
            for (int deviceID = 0; deviceID < deviceCount; deviceID++)
            {
                devices.Add(new AudioDevice(deviceID));
            }

            // Identical lists, e.g. the same two devices in the same order, keep the old list and
            // emit nothing.
            if (!CollectionsEqual(this.devices, devices))
            {
                this.devices = devices;
                refreshed.OnNext(true);
            }
        }
        static bool CollectionsEqual<T>(IEnumerable<T> a, IEnumerable<T> b)
        {
            // Lengths are compared first because Zip stops at the shorter sequence and would
            // otherwise report a matching prefix as equal.
            if (a.Count() != b.Count())
                return false;
            return a.Zip(b, (x, y) => x.Equals(y)).All(item => item);
        }

        private IList<AudioDevice> devices = new List<AudioDevice>();

        public IList<AudioDevice> Devices
        {
            get
            {
                return this.devices;
            }
        }

        public AudioDeviceEnumerator(CancellationToken lifetime)
        {
            Refresh();
            DeviceMessageListener.Listen(lifetime, Refresh, Refresh);
        }
    }
}
