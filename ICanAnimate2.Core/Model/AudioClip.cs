using System;
using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// One placement of an imported or recorded sound on an audio track: SourceLength of the
    /// source, read from SourceStart on, plays at StartTime in the clip.
    /// </summary>
    public class AudioClip
    {
        public AudioClip(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public AudioProjectResource Source { get; set; }

        public Value<TimeSpan> StartTime { get; set; }

        public Value<TimeSpan> SourceStart { get; set; }

        public Value<TimeSpan> SourceLength { get; set; }

        public float Volume { get; set; }

        private static int nextId = 1;

        public static int AllocId()
        {
            return nextId++;
        }
    }
}
