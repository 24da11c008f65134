/*
 * Builds one 32-bit float mixer stream from a set of timed clips. Each clip is decoded to PCM,
 * brought to 16-bit 44.1 kHz where needed, placed on the timeline by a WaveOffsetStream, given its
 * volume through WaveChannel32 and added as a mixer input. Clips whose file fails to open or
 * decode, or whose extension is neither mp3 nor wav, are left out without error. Readers can take
 * the mix as float or as 16-bit, and Dispose or the finalizer releases the channel streams and the
 * mixer together.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace AudioLib
{
    using global::NAudio.Wave;    

    public class AudioMix : IDisposable
    {
        WaveMixerStream32 mixer;

        /// <summary>
        /// Collects each clip's channel stream so that Dispose can release them along with the
        /// mixer.
        /// </summary>
        List<IDisposable> disposeList = new List<IDisposable>();

        public AudioMix(IEnumerable<AudioClip> clips)
        {
            mixer = new WaveMixerStream32();


            foreach (AudioClip c in clips)
            {
                try
                {
                    if (c.Filename.ToLowerInvariant().EndsWith(".mp3"))
                    {
                        AddMp3Clip(c);

                    }
                    else if (c.Filename.ToLowerInvariant().EndsWith(".wav"))
                    {
                        AddWavClip(c);
                    }
                }
                catch
                {
                    //there's always the risk that the file won't exist, or it'll be corrupt
                    //might want to externalize this
                }
            }
        }

        public void SeekToOffset(TimeSpan offset)
        {
            // Example: 1.5 s at 352800 bytes per second (44.1 kHz stereo float) is byte 529200,
            // already a multiple of the 8-byte frame; other values are rounded down to a frame
            // boundary.
            long pos = (long)(offset.TotalSeconds * mixer.WaveFormat.AverageBytesPerSecond);
            long blockAlign = mixer.WaveFormat.BlockAlign;
            pos = (pos / blockAlign) * blockAlign;
            mixer.Seek(pos, SeekOrigin.Begin);
        }

        public Stream Get16BitStream()
        {
            // Every call wraps the same mixer, so the 16-bit view shares its position with the
            // 32-bit one.
            return new Wave32To16Stream(mixer);
        }

        public Stream Get32BitStream()
        {
            return mixer;
        }

        public int BytesPerSecond
        {
            get
            {
                return mixer.WaveFormat.AverageBytesPerSecond;
            }
        }

        public WaveMixerStream32 Mixer
        {
            get
            {
                return this.mixer;
            }
        }

        private void AddMp3Clip(AudioClip clip)
        {
            WaveStream reader = new Mp3FileReader(clip.Filename);
            // The block-align wrapper lets the offset stream reposition the decoded data at byte
            // offsets that need not fall on a block boundary.
            WaveStream pcmStream = new BlockAlignReductionStream(WaveFormatConversionStream.CreatePcmStream(reader));
            WaveStream offset = new WaveOffsetStream(pcmStream, clip.StartTime, clip.SourceOffset, clip.SourceLength);

            // Resampling is applied after the offset stream, so StartTime and SourceOffset act on
            // the decoded source format.
            if (offset.WaveFormat.BitsPerSample != 16 || offset.WaveFormat.SampleRate != 44100)
            {
                offset = new WaveFormatConversionStream(new WaveFormat(44100, 16, offset.WaveFormat.Channels), offset);

            }

            WaveChannel32 wc = new WaveChannel32(offset);
            wc.Volume = clip.Volume;
            mixer.AddInputStream(wc);

            disposeList.Add(wc);
        }

        private void AddWavClip(AudioClip clip)
        {            
            WaveStream reader = new WaveFileReader(clip.Filename);            
            // Only non-PCM wav data goes through the PCM conversion; PCM data is used as read.
            if (reader.WaveFormat.Encoding != WaveFormatEncoding.Pcm)
            {
                reader = WaveFormatConversionStream.CreatePcmStream(reader);
                reader = new BlockAlignReductionStream(reader);
            }
            if (reader.WaveFormat.BitsPerSample != 16 || reader.WaveFormat.SampleRate != 44100)
            {
                reader = new WaveFormatConversionStream(new WaveFormat(44100, 16, reader.WaveFormat.Channels), reader);
            }
            // Here the offset stream wraps the already converted 16-bit 44.1 kHz data, the reverse
            // of the mp3 order.
            WaveStream offset = new WaveOffsetStream(reader, clip.StartTime, clip.SourceOffset, clip.SourceLength);

            WaveChannel32 wc = new WaveChannel32(offset);
            wc.Volume = clip.Volume;
            mixer.AddInputStream(wc);

            disposeList.Add(wc);
        }

        ~AudioMix()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // Suppressing first keeps the finalizer from running Dispose a second time after an
            // explicit call.
            GC.SuppressFinalize(this);
            foreach (IDisposable d in disposeList) d.Dispose();            
            mixer.Dispose();
        }
    }
}
