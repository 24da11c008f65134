/*
 * Builds and caches waveform summaries, one byte for each 1/1600 s of audio, keyed by project id
 * and imported audio file id. PokeFile starts a background load when the key is neither cached nor
 * pending. The result is stored by a continuation on the synchronization context current when
 * PokeFile ran, and ValidRangeChanged then reports the filled range. The dictionaries are
 * therefore updated there rather than on the worker thread. GetWaveSummaryEntry is the read side
 * and returns 0 for anything not yet loaded or out of range, so callers can draw before loading
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AudioLib;

using NAudio.Wave;

using System.IO;

namespace ICanAnimate2.Model
{
    public class AudioSummaryCache
    {
        Dictionary<Tuple<int, int>, byte[]> audioWaveforms = new Dictionary<Tuple<int, int>, byte[]>();

        /// <summary>
        /// Keys whose load has started but not finished; this stops repeated PokeFile calls from
        /// starting duplicate loads.
        /// </summary>
        HashSet<Tuple<int, int>> loadPending = new HashSet<Tuple<int, int>>();

        public AudioSummaryCache()
        {
        }

        public event AudioWaveformValidRangeDelegate ValidRangeChanged;

        /// <summary>
        /// Clears loaded summaries only; pending keys stay in loadPending, and their continuations
        /// still add results afterwards.
        /// </summary>
        public void FlushCache()
        {
            audioWaveforms.Clear();
        }

        public void PokeFile(Project project, int audioFileId)
        {
            var cacheKey = new Tuple<int, int>(project.ProjectId, audioFileId);

            if (!audioWaveforms.ContainsKey(cacheKey) && !loadPending.Contains(cacheKey))
            {
                loadPending.Add(cacheKey);

                LoadAudioWaveform(project, audioFileId);
            }
        }

        public byte GetWaveSummaryEntry(int projectId, int audioFileId, int index)
        {
            var cacheKey = new Tuple<int, int>(projectId, audioFileId);
            
            if ( ! audioWaveforms.ContainsKey(cacheKey))
            {
                return 0;
            }
            else
            {
                var data = audioWaveforms[cacheKey];
                
                if (index >= data.Length)
                {
                    return 0;
                }
                 
                return data[index];
            }
        }

        void LoadAudioWaveform(Project project, int audioFileId)
        {
            // Resource properties are read here on the calling thread and only plain values go to
            // the worker, so the task never touches the project.
            var resource = project.ImportedAudio[audioFileId];

            var duration = resource.GetDuration();

            string audioFilePath = resource.AbsolutePath;

            var audioType = resource.GetAudioType();

            if (duration != null)
            {
                var task = Task.Factory.StartNew(() => DoLoadAudioWaveform(audioFilePath, audioType, duration.Value),
                                                 TaskCreationOptions.LongRunning);

                // even if something else has caused this file to be taken out of the queue, it still goes through the loading process
                // just to get the code a bit simpler
                int capturedProjectId = project.ProjectId;
                // FromCurrentSynchronizationContext throws when there is no current context, so
                // PokeFile must run on a thread that has one, such as the UI thread.
                // valuesTask.Result rethrows if the load failed.
                task.ContinueWith(valuesTask =>
                                      {
                                          var data = valuesTask.Result;

                                          var cacheKey = new Tuple<int, int>(capturedProjectId, audioFileId);

                                          audioWaveforms.Add(cacheKey, data);
                                          loadPending.Remove(cacheKey);


                                          if (ValidRangeChanged != null)
                                          {
                                              ValidRangeChanged(capturedProjectId, audioFileId, 0, data.Length);
                                          }

                                      }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Example: 2.5 s of audio gives 4000 entries. Entry i reads the bytes from
        /// bytesPerSecond*i/1600 to bytesPerSecond*(i+1)/1600, each aligned down to 4 bytes; at
        /// 176400 bytes per second, entry 1 covers roughly bytes 110 to 220 before alignment.
        /// </summary>
        byte[] DoLoadAudioWaveform(string filePath, AudioType audioType, TimeSpan duration)
        {
            using (var input = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                Option<WaveStream> maybeStream = StreamParsing.GetStream(input, audioType, requiresPcm16at44khz: true);

                if (maybeStream.IsSome)
                {
                    WaveStream audioStream = maybeStream.Value;
                    
                    int numSamples = (int)(WaveSummaryPixelsPerSecond * duration.TotalSeconds);

                    var output = new byte[numSamples];

                    long bytesPerSecond = audioStream.WaveFormat.AverageBytesPerSecond;

                    long desiredBytesPerPixel = (long)(bytesPerSecond / WaveSummaryPixelsPerSecond);

                    long bytesPerSample = 4;
                    
                    long sampleBufferSize = SampleAggregator.AlignUp(desiredBytesPerPixel, bytesPerSample);

                    for (int i = 0; i < numSamples; i++)
                    {

                        long startByte = bytesPerSecond * i / 1600;
                        startByte = SampleAggregator.AlignDown(startByte, bytesPerSample);

                        long endByte = SampleAggregator.AlignDown(bytesPerSecond * (i + 1) / 1600, bytesPerSample);

                        audioStream.Seek(startByte, SeekOrigin.Begin);

                        int length = (int)(endByte - startByte);

                        // Entries whose aligned range is empty keep the value 0.
                        if (length > 0)
                        {
                            var data = new byte[length];
                            audioStream.Read(data, 0, length);

                            double sample = SampleAggregator.GetMaxSample(data, audioStream.WaveFormat.BitsPerSample / 8, typeof(Int16));

                            output[i] = (byte)(sample * 255);
                        }
                    }

                    return output;
                }
                else
                {
                    // Files StreamParsing cannot read give an empty summary, so every lookup for
                    // them returns 0.
                    return new byte[0];
                }
            }
        }

        public const double WaveSummaryPixelsPerSecond = 1600;
    }
}
