/*
 * Same timeline description as AudioClip, but read from an open stream whose format is given by
 * AudioType; Volume defaults to full level, 1.
 */
using System;
using System.IO;

namespace AudioLib
{
    public class MixClip
    {
        public Stream Data { get; set; }
        public AudioType AudioType { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan SourceOffset { get; set; }
        public TimeSpan SourceLength { get; set; }
        public float Volume { get; set; }

        public MixClip()
        {
            this.Volume = 1;
        }
    }
}
