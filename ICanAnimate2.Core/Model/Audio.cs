/*
 * Groups what an audio recording refers to: a recordable resource, a start time and a track. Also
 * declares callback signatures for audio track changes and waveform valid-range updates.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MediaCapture;

namespace ICanAnimate2.Model {
  // Project resource that can be recorded
  public struct AudioRecordingState {
    public RecordingAudioProjectResource Resource;
    public TimeSpan StartTime;
    public AudioTrack Track;
  }

  public delegate void AudioTrackChangeDelegate(AudioTrack track, AudioClip affectedClip);

  public delegate void AudioWaveformValidRangeDelegate(int projectId, int audioFileId, int validRangeStartIndex, int validRangeLength);
}
