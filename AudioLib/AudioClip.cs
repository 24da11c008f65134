/*
 * Describes one clip on a mix timeline; AudioMix opens the named file, skips SourceOffset, plays
 * SourceLength of it from StartTime and scales it by Volume, which defaults to 1.
 */
using System;

namespace AudioLib
{
    public class AudioClip
    {
        //The name of the file this clip will read from
        public string Filename { get; set; }

        //The timespan this clip should start playing on the timeline
        public TimeSpan StartTime { get; set; }

        //The timespan to skip from the beginning of the source file before starting this clip
        public TimeSpan SourceOffset { get; set; }

        //The duration of the input audio file to read
        public TimeSpan SourceLength { get; set; }

        public float Volume { get; set; }

        public AudioClip()
        {
            Volume = 1;
        }
    }
}
