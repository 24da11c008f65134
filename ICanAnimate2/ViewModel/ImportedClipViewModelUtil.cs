/*
 * Builds the list item for an imported audio resource: a name from the file name, a duration text,
 * an enabled flag and a play toggle. The resource counts as playable only if it reports a duration
 * and its stream opens and passes AudioFileInspector; a failed check or any exception clears the
 * duration, which disables the item and shows "?:??". Starting playback first asks the messaging
 * service to stop all playback, and the player's own IsPlaying stream feeds the IsPlaying output.
 */
using System;
using ICanAnimate2.Model;
using System.Reactive.Linq;
using ICanAnimate2.ReactiveModelView;
using System.Reactive.Subjects;
using System.IO;
using AudioLib;
using ICanAnimate2.NewAudio;
using System.Diagnostics.Contracts;

namespace ICanAnimate2.ViewModel
{
	public static class ImportedClipViewModelUtil
	{
		/// <summary>
		/// Rounds total seconds before splitting, so 125.6 s gives (2, 6) and 59.6 s gives (1, 0)
		/// rather than (0, 60).
		/// </summary>
		private static Tuple<int, int> ToMinsSeconds(TimeSpan timeSpan)
		{
			return new Tuple<int, int>(
				(int)Math.Round(timeSpan.TotalSeconds) / 60,
				(int)Math.Round(timeSpan.TotalSeconds) % 60);
		}

		/// <summary>
		/// Minutes are unpadded and seconds take two digits, so (2, 6) reads "2:06".
		/// </summary>
		private static string FormatTime(Tuple<int, int> minsSeconds) { return string.Format("{0}:{1:00}", minsSeconds.Item1, minsSeconds.Item2); }

		public static string AudioDisplayName(ProjectResource source)
		{
			return Path.GetFileNameWithoutExtension(source.RelativePath);
		}

		public static string FormatDuration(TimeSpan? duration)
		{
			if (duration.HasValue) return FormatTime(ToMinsSeconds(duration.Value));
			return "?:??";
		}

		public static FRPViewModel MakeImportedClipViewModel(AudioProjectResource source, Project project, ApplicationModel appModel)
		{
			var result = new FRPViewModel((int)DragTypes.ImportedAudioClip, source);
			result.RegisterOutput<string>("Name", Observable.Return(AudioDisplayName(source)));

			var durationTimeSpan = source.GetDuration();

			// Determine whether file is valid or not
			try
			{
				using (var stream = source.OpenStream())
				{
					if (!AudioFileInspector.IsFileReadable(stream, source.AbsolutePath))
					{
						durationTimeSpan = null;
					}
				}
			}
			catch
			{
				durationTimeSpan = null;
			}

			result.RegisterConstant("IsEnabled", durationTimeSpan.HasValue);
			result.RegisterOutput<string>("Time", Observable.Return(FormatDuration(durationTimeSpan)));

			var isPlaying = new Subject<bool>();
			result.RegisterOutput("IsPlaying", isPlaying);
			isPlaying.OnNext(false);

			var isPlayingInput = result.RegisterInput<bool>("IsPlaying");
			var player = new RepeatablePlayer(source);

			// This player also obeys the shared stop message, so starting another clip stops this
			// one.
			appModel.ScreenState.ViewModelMessaging.StopPlayback.Subscribe(x => player.Stop());

			isPlayingInput.Subscribe(x =>
				{
					if (x)
					{
						appModel.ScreenState.ViewModelMessaging.StopAllPlayback();
						player.Play();
					}
					else
					{
						player.Stop();
					}
				});

			player.IsPlaying.Subscribe(isPlaying);

			return result;
		}
	}
}
