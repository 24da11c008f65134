/*
 * Wraps the capability record of one wave-in device so that device lists can be compared by value:
 * two instances are equal when their records are equal, and the hash comes from the same record to
 * keep Equals and GetHashCode consistent.
 */
using System;

namespace AudioLib
{
    using NAudio.Wave;

    public class AudioDevice
    {
        private WaveInCapabilities caps;

        public AudioDevice(int deviceID)
        {
            this.caps = WaveIn.GetCapabilities(deviceID);
        }

        public override bool Equals(object obj)
        {
            var other = obj as AudioDevice;
            if (other == null)
                return false;
            return this.caps.Equals(other.caps);
        }

        public override int GetHashCode()
        {
            return this.caps.GetHashCode();
        }

        public string ProductName { get { return caps.ProductName; } }
    }
}
