/*
 * Builds a 32-bit float mixer from stream-based clips. Each clip's data is parsed to 16-bit
 * 44.1 kHz, placed on the timeline by a WaveOffsetStream and given its volume through
 * WaveChannel32; clips whose data cannot be parsed are left out. The second item of the result
 * disposes the channel streams and the clips' data streams.
 */
using System;
using System.Collections.Generic;

namespace AudioLib
{
    using global::NAudio.Wave;

    public static class PlaybackMixing
    {
        public static Tuple<WaveMixerStream32, IDisposable> ConstructMixer(IEnumerable<MixClip> clips)
        {
            var mixer = new WaveMixerStream32();
            var disposeList = new List<IDisposable>();

            foreach (MixClip clip in clips)
            {
                disposeList.Add(clip.Data);
                var stream = StreamParsing.GetStream(clip.Data, clip.AudioType, true);
                if (stream.IsSome)
                {
                    WaveStream offset = new WaveOffsetStream(stream.Value, clip.StartTime, clip.SourceOffset, clip.SourceLength);
                    WaveChannel32 wc = new WaveChannel32(offset);
                    wc.Volume = clip.Volume;
                    mixer.AddInputStream(wc);
                    disposeList.Add(wc);
                }
            }

            return Tuple.Create(mixer, (IDisposable)new DelegateDisposable(() =>
            {
                foreach (IDisposable d in disposeList) d.Dispose();
            }));
        }
    }
}
