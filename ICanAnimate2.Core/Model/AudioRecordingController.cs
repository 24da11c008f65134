using System;
using System.Windows.Threading;
using AudioLib;
using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Model
{
	public class RecordingController
	{
		private readonly AudioController audioController;
		private readonly AudioCaptureModule audioCapture;
		private readonly Value<RecordingSession> inProgress = new Value<RecordingSession>(null);
		private readonly Value<TimeSpan?> recordingThumbTarget = new Value<TimeSpan?>(null);

		public RecordingController(AudioController audioController, AudioCaptureModule audioCapture, ScreenState screenState, System.Threading.CancellationToken lifetime)
		{
			this.audioController = audioController;
			this.audioCapture = audioCapture;
			this.SyncThumbPosition(screenState, lifetime);
		}

		public IObservable<bool> IsRecording { get { return inProgress.Select(x => x != null); } }
		public IObservable<AudioRecordingState?> RecordingState { get { return inProgress.Select(x => x == null ? null : (AudioRecordingState?)x.recordingState); } }

		public void StartRecording(Project project, Clip clip)
		{
			if (inProgress.Current != null)
			{
				throw new InvalidOperationException("Cannot start recording audio while already recording another audio clip");
			}
			inProgress.Current = new RecordingSession(audioController, audioCapture, project, clip, x => recordingThumbTarget.Current = x);
		}

		public void StopRecording()
		{
			if (inProgress.Current != null)
			{
				inProgress.Current.Dispose();
				inProgress.Current = null;
				recordingThumbTarget.Current = null;
			}
		}

		private void SyncThumbPosition(ScreenState screenState, System.Threading.CancellationToken lifetime)
		{
			DispatcherOperation op = null;
			recordingThumbTarget.LatestValue(lifetime, value =>
			{
				if (value != null)
				{
					if (screenState.CurrentClip != null)
					{
						var clip = screenState.CurrentClip;
						if (op != null)
						{
							op.Abort();
						}
						op = Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
						{
							clip.ThumbPosition.Current = value.Value;
						}), DispatcherPriority.Background);
					}
				}
			});
		}
	}

	public class RecordingSession : IDisposable
	{
		private bool disposed = false;
		private AudioRecorder recorder;
		private IDisposable recordingLengthSubscription;
		private readonly Project project;

		public AudioRecordingState recordingState;

		public RecordingSession(AudioController audioController, AudioCaptureModule audioCapture, Project project, Clip clip, Action<TimeSpan> onClipEndChanged)
		{
			this.project = project;

			this.recordingState = new AudioRecordingState
			{
				Track = clip.GetEmptyAudioTrack(clip.ThumbPosition.Current),
				StartTime = clip.ThumbPosition.Current,
				Resource = project.CreateRecordingItem(),
			};

			recordingLengthSubscription = recordingState.Resource.Duration.Subscribe(
				length =>
				{
					onClipEndChanged(recordingState.StartTime + length);
				});

			recorder = new AudioRecorder(audioController.Devices(), audioCapture.SelectedDeviceIndex(), recordingState.Resource);
		}

		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;
				recorder.Dispose();
				recordingLengthSubscription.Dispose();
				var sourceItem = new AudioProjectResource(project, recordingState.Resource.RelativePath);
				project.ImportedAudio.Add(sourceItem);
				var clip = new AudioClip(AudioClip.AllocId())
				{
					Source = sourceItem,
					StartTime = new Value<TimeSpan>(recordingState.StartTime),
					SourceStart = new Value<TimeSpan>(TimeSpan.Zero),
					SourceLength = new Value<TimeSpan>(recordingState.Resource.Duration.Current),
					Volume = 1.0f
				};
				recordingState.Track.AudioClips.Add(clip);
			}
		}
	}
}
