/*
 * Listens to one input device through Devices and reports the peak level of every buffer, between
 * 0 and 1, through SignalVolumeChanged until it is disposed.
 */
using System;
using NAudio.Wave;

namespace AudioLib.AudioDevices
{
    public delegate void VolumeChanged(double volume);

    class SignalVolumeProcessor : IDisposable
    {
        IDisposable listener;

        public event VolumeChanged SignalVolumeChanged;

        public SignalVolumeProcessor(Devices devices, int deviceIndex)
        {
            listener = devices.StartListening(deviceIndex, WaveDataAvailable);
        }

        public void Dispose()
        {
            listener.Dispose();
        }

        void WaveDataAvailable(WaveFormat format, WaveInEventArgs e)
        {
            byte[] data = new byte[e.BytesRecorded];
            Buffer.BlockCopy(e.Buffer, 0, data, 0, e.BytesRecorded);
            double volume = SampleAggregator.GetMaxSample(data, format.BitsPerSample / 8, typeof(short));
            if (SignalVolumeChanged != null)
            {
                SignalVolumeChanged(volume);
            }
        }
    }
}
