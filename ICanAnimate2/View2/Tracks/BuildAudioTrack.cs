	/*
	 * Builds the WPF views for an audio track on the timeline and for the clips on it.
	 * BuildTrackView makes a ListBox whose items sit on a Canvas, keeps its selection in step with
	 * the shared ViewState, and handles drops of timeline clips and library audio.
	 * BuildAudioClipView makes one positioned item per clip: a waveform drawn page by page from
	 * the audio summary cache, trim thumbs on both edges, and drag-out support.
	 * BuildAudioRecordingView makes a simpler item for a recording in progress. Every model change
	 * goes through the project's CommandBuffer so it can be undone, and every pixel position is a
	 * time multiplied by the latest pixels-per-second value.
	 */
	using AudioLib;
	using ICanAnimate2.Model;
	using AudioClip = ICanAnimate2.Model.AudioClip;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using Bitmap = System.Drawing.Bitmap;
	using System.IO;
	using ICanAnimate2.ReactiveModel;
	using System.Linq;
	using System.Reactive.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using ICanAnimate2.NewAudio;
	using ICanAnimate2.View;

	namespace ICanAnimate2.View2.Tracks
	{
		public static class BuildAudioTrack
		{
			/// <summary>
			/// Fixed horizontal scale, in pixels per second, for the waveform bitmaps. It does not
			/// change with zoom. Waveform page offsets, source widths and the SourceStart shift are
			/// all worked out at this scale.
			/// </summary>
			const double RenderPixelsPerSecond = 804.0;

			/// <summary>
			/// Returns the parts and the width subscription, which is the only disposable handed
			/// back to the caller. Item positions rely on the Canvas template set below.
			/// </summary>
			public static Tuple<AudioTrackViewParts, IDisposable> BuildTrackView(CancellationToken lifetime, ApplicationModel appModel, Project project, Clip clip, AudioTrack track, IObservable<double> pixelsPerSecondStream, ViewState viewState)
			{
				var regionWindow = new ListBox();
				regionWindow.Height = 25;
				regionWindow.BorderThickness = new Thickness(0);
				regionWindow.Background = Brushes.Transparent;
				regionWindow.HorizontalAlignment = HorizontalAlignment.Stretch;
				// Replaces the ListBox's panel with a Canvas that hosts the items. Each clip item
				// can then be placed with Canvas.SetLeft instead of being stacked.
				var template = (ControlTemplate) XamlReader.Parse(
					 @"<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" TargetType=""ListBox"">"
					+ @"<Canvas Background=""Transparent""" + " IsItemsHost=\"True\"" + @" />"
					+ @"</ControlTemplate>"
					);
				regionWindow.Template = template;

				// MinWidth follows the track duration at the current zoom. For example, 10 s at 50
				// pps gives 500 px.
				var widthSubscription = AudioTrackWidth(pixelsPerSecondStream, track).Subscribe(x =>
				{
					regionWindow.MinWidth = x;
				});

				var parts = new AudioTrackViewParts
				{
					ListBox = regionWindow,
					Adorner = null,
				};

				// Pushes the list box selection into the ViewState. Each item's Tag holds its clip
				// id, which is looked up in this track's clips. The flag skips this while
				// WatchChanges below is copying the ViewState selection back, so the two updates
				// don't feed each other.
				regionWindow.SelectionChanged += (s, e) =>
				{
					if (parts.SuspendSelectionEvents)
						return;

					var selectedClips = regionWindow.SelectedItems
						.Cast<ListBoxItem>()
						.Select(x => (int)x.Tag)
						.Select(clipId => new SelectedTimelineObject(track, track.AudioClips.First(y => y.Id == clipId)));
					viewState.SelectedTimelineItems.ReplaceWith(selectedClips);
				};

				// Applies ViewState selection changes to the list box. It clears the selection if
				// the selected clip was removed, and selects only the first added clip.
				Controllers.EditorCtrl.Timeline.SelectionHelpers.WatchChanges<AudioClip>(
					lifetime,
					viewState,
					track,
					(added, removed) =>
				{
					parts.SuspendSelectionEvents = true;
					if (regionWindow.SelectedIndex >= 0)
					{
						if (removed.Any(x => x.Id == (int)((FrameworkElement)regionWindow.SelectedItem).Tag))
						{
							regionWindow.SelectedIndex = -1;
						}
					}

					if (added.Any())
					{
						int addedId = added.First().Id;
						var listBoxItem = regionWindow.Items.OfType<FrameworkElement>().First(y => (int)y.Tag == addedId);
						regionWindow.SelectedItem = listBoxItem;
					}
					parts.SuspendSelectionEvents = false;
				});

				// Creates at most one drop-highlight adorner. Repeated DragOver calls reuse the
				// one that already exists.
				parts.CreateAdorner = () =>
				{
					if (parts.Adorner == null)
					{
						var adorner = new SolidRectAdorner(regionWindow);
						adorner.AreaToFill = new Rect(0, 0, 0, 0);
						adorner.Fill = Brushes.Yellow;
						AdornerLayer.GetAdornerLayer(regionWindow).Add(adorner);
						parts.Adorner = adorner;
					}
				};

				parts.RemoveAdorner = () =>
				{
					if (parts.Adorner != null)
					{
						AdornerLayer.GetAdornerLayer(regionWindow).Remove(parts.Adorner);
						parts.Adorner = null;
					}
				};

				// Holds the latest zoom value so the drag handlers can turn mouse X into time.
				double pps = 0;
				pixelsPerSecondStream.Subscribe(x =>
				{
					pps = x;
				});

				regionWindow.AllowDrop = true;
				regionWindow.DragOver += (s, e) =>
				{
					if (e.Data.GetData(typeof(AudioClipDragData)) != null)
					{
						var dragData = (AudioClipDragData)e.Data.GetData(typeof(AudioClipDragData));
						parts.CreateAdorner();
						// Subtracting the grab offset keeps the point where the clip was grabbed
						// under the cursor. For example, X 300, offset 20 and 100 pps give 2.8 s.
						// The yellow area then shows the start the track proposes, with the clip's
						// own length as its width.
						var from = TimeSpan.FromSeconds((e.GetPosition(regionWindow).X - dragData.DragMouseXOffset) / pps);
						var proposed = track.GetFirstFreeSpace(from, dragData.AudioClipId);
						var left = proposed.TotalSeconds * pps;
						var width = dragData.Duration.TotalSeconds * pps;
						parts.Adorner.AreaToFill = new Rect(left, 0, width, regionWindow.ActualHeight);
					}
					else if (e.Data.GetData(typeof(AudioLibraryDragData)) != null)
					{
						var dragData = (AudioLibraryDragData)e.Data.GetData(typeof(AudioLibraryDragData));
						parts.CreateAdorner();
						// A library item has no grab offset, so the cursor X itself becomes the
						// start time.
						var from = TimeSpan.FromSeconds(e.GetPosition(regionWindow).X / pps);
						var proposed = track.GetFirstFreeSpace(from);
						var left = proposed.TotalSeconds * pps;
						var width = dragData.Duration.TotalSeconds * pps;
						parts.Adorner.AreaToFill = new Rect(left, 0, width, regionWindow.ActualHeight);
					}
					else
					{
						// Data of any other kind is refused.
						e.Effects = DragDropEffects.None;
						e.Handled = true;
					}
				};
				regionWindow.DragLeave += (s, e) =>
				{
					parts.RemoveAdorner();
				};
				// A timeline clip is moved from whichever audio track of this clip holds it, which
				// may be this same track. A library drop creates a new clip.
				regionWindow.Drop += (s, e) =>
				{
					parts.RemoveAdorner();
					if (e.Data.GetData(typeof(AudioClipDragData)) != null)
					{
						var dragData = (AudioClipDragData)e.Data.GetData(typeof(AudioClipDragData));
						var desiredStart = TimeSpan.FromSeconds((e.GetPosition(regionWindow).X - dragData.DragMouseXOffset) / pps);
						var sourceTrack = clip.Tracks.OfType<AudioTrack>().FirstOrDefault(x => x.AudioClips.Any(y => y.Id == dragData.AudioClipId));
						if (sourceTrack != null)
							DropAudioClipFromTimeline(project, sourceTrack, dragData.AudioClipId, track, desiredStart);
					}
					else if (e.Data.GetData(typeof(AudioLibraryDragData)) != null)
					{
						var dragData = (AudioLibraryDragData)e.Data.GetData(typeof(AudioLibraryDragData));
						var desiredStart = TimeSpan.FromSeconds(e.GetPosition(regionWindow).X / pps);
						DropClipFromLibrary(appModel, project, dragData.AudioSourceIndex, track, desiredStart);
					}
				};




				return Tuple.Create(parts, (IDisposable)widthSubscription);
			}

			/// <summary>
			/// The free start is computed before the clip is removed. Removal, the start-time
			/// change and the add all sit between BeginBlock and EndBlock in one block of the
			/// command buffer.
			/// </summary>
			private static void DropAudioClipFromTimeline(Project project, AudioTrack sourceTrack,
				int audioClipId, AudioTrack targetTrack, TimeSpan desiredStart)
			{
				var audioClip = sourceTrack.AudioClips.First(x => x.Id == audioClipId);
				TimeSpan actualStart = targetTrack.GetFirstFreeSpace(desiredStart, audioClipId);

				project.CommandBuffer.BeginBlock();
				AudioCommands.RemoveAudioClip(project.CommandBuffer, sourceTrack, audioClip);
				// The old start is captured here so the undo action can restore it exactly.
				var originalStartTime = audioClip.StartTime.Current;
				project.CommandBuffer.Apply(() =>
				{
					audioClip.StartTime.Current = actualStart;
				}, () =>
				{
					audioClip.StartTime.Current = originalStartTime;
				});
				AudioCommands.AddAudioClip(project.CommandBuffer, targetTrack, audioClip);
				project.CommandBuffer.EndBlock();
			}

			/// <summary>
			/// Adds a new clip that covers the whole source at full volume. If the source duration
			/// is unknown, nothing is added.
			/// </summary>
			private static void DropClipFromLibrary(ApplicationModel appModel, Project project, int audioResourceIndex,
				AudioTrack targetTrack, TimeSpan desiredStart)
			{
				var actualStart = targetTrack.GetFirstFreeSpace(desiredStart);
				var sourceResource = project.ImportedAudio[audioResourceIndex];
				var duration = sourceResource.GetDuration();
				if (duration.HasValue)
				{
					var audioClip = new AudioClip(AudioClip.AllocId())
					{
						Source = sourceResource,
						StartTime = new Value<TimeSpan>(actualStart),
						SourceStart = new Value<TimeSpan>(TimeSpan.Zero),
						SourceLength = new Value<TimeSpan>(duration.Value),
						Volume = 1.0f,
					};
					AudioCommands.AddAudioClip(project.CommandBuffer, targetTrack, audioClip);
				}
			}

			/// <summary>
			/// CombineLatest emits only after both streams have produced a value, and again
			/// whenever either one changes.
			/// </summary>
			private static IObservable<double> AudioTrackWidth(IObservable<double> pixelsPerSecond, AudioTrack track)
			{
				return Observable.CombineLatest(pixelsPerSecond, track.ObserveDuration(), (pps, duration) =>
				{
					return duration.TotalSeconds * pps;
				});
			}

			/// <summary>
			/// Builds one clip item whose Tag is the clip id. Its grid stacks the background, the
			/// waveform and the left and right trim thumbs, and zoom and model changes move and
			/// resize it.
			/// </summary>
			public static AudioClipViewParts BuildAudioClipView(int audioClipId, AudioClip audioClip, IObservable<double> pixelsPerSecond,
				ApplicationModel appModel, int projectId, Project project, int audioTrackId, AudioTrack audioTrack)
			{

				// The position of the source in ImportedAudio is the file id used with the summary
				// cache.
				int audioFileId = project.ImportedAudio.IndexOf(audioClip.Source);
				var item = new ListBoxItem();
				item.Margin = new Thickness(0);
				item.Padding = new Thickness(0);
				item.Tag = audioClipId;
				var containerGrid = new Grid();
				containerGrid.Height = 25;
				containerGrid.ClipToBounds = true;
				AudioClipLeftOffset(pixelsPerSecond, audioClip).Subscribe(x =>
				{
					Canvas.SetLeft(item, x);
				});
				AudioClipWidth(pixelsPerSecond, audioClip).Subscribe(x =>
				{
					containerGrid.Width = x;
				});
				var windowedImage = new WindowedImage()
				{
					PageWidth = 256,
					PageHeight = 26,
				};

				appModel.MediaAudio.AudioSummaryCache.PokeFile(project, audioFileId);

				// Draws one page of the waveform. The page's pixel offset becomes a time at the
				// render scale; for example, xOffset 1608 gives 2 s. Summary entries are then read
				// from the cache by index.
				var imageProxy = new PagedImageProxy((Bitmap buffer, int xOffset, int yOffset) =>
				{
					TimeSpan xOffsetTS = TimeSpan.FromSeconds(xOffset / RenderPixelsPerSecond);
					WaveformRendering.FillWaveformBitmap(buffer, 0, buffer.Width, xOffsetTS, RenderPixelsPerSecond,
						(int index) => appModel.MediaAudio.AudioSummaryCache.GetWaveSummaryEntry(projectId, audioFileId, index));
				});


				// The full image spans the clip's source length at the render scale. For example,
				// 1.5 s gives 1206 px.
				AudioWaveformWidth(audioClip).Subscribe(x =>
				{
					imageProxy.SourceWidth = x;
				});
				imageProxy.SourceHeight = 25;
				windowedImage.Source = imageProxy;
				// Shifts the image left by the trimmed source start, so the visible waveform
				// begins at the part of the source the clip plays.
				audioClip.SourceStart.Select(x =>
				{
					return new Vector(-x.TotalSeconds * RenderPixelsPerSecond, 0);
				}).Subscribe(x =>
				{
					windowedImage.Offset = x;
				});

				// Redraws only when the changed range belongs to this project and this audio file.
				AudioWaveformValidRangeDelegate validRangeSub = (msgProjectId, msgAudioFileId, validRangeStartIndex, validRangeLength) =>
				{
					if (msgProjectId == projectId && msgAudioFileId == audioFileId)
						imageProxy.OnInvalidateImage();
				};
				appModel.MediaAudio.AudioSummaryCache.ValidRangeChanged += validRangeSub;

				var bgRect = BuildAudioClipBackground();
				var normalBorder = Brushes.Black;
				var selectedBorder = new SolidColorBrush(Color.FromRgb(255, 212, 86));
				// The background border turns a highlight colour while the item is selected.
				var isSelectedPropDescriptor = DependencyPropertyDescriptor.FromProperty(ListBoxItem.IsSelectedProperty, item.GetType());
				if (isSelectedPropDescriptor != null)
				{
					isSelectedPropDescriptor.AddValueChanged(item, new EventHandler((s, e) =>
					{
						bgRect.Stroke = item.IsSelected ? selectedBorder : normalBorder;

					}));
				}
				double pps = 0;
				pixelsPerSecond.Subscribe(x => pps = x);

				// Set while either thumb is being dragged, so a trim does not also start a clip
				// drag-and-drop.
				bool isDragging = false;
				var rightThumb = new Thumb();
				rightThumb.Width = 8;
				rightThumb.HorizontalAlignment = HorizontalAlignment.Right;
				rightThumb.DragDelta += (s, e) =>
				{
					// Each drag step arrives in pixels and becomes a time delta at the current
					// zoom. For example, 25 px at 100 pps gives 0.25 s.
					TimeSpan timeDelta = TimeSpan.FromSeconds(e.HorizontalChange / pps);
					TrimAudioClipEnd(appModel, project, audioTrack, audioClip, timeDelta);
					e.Handled = true;
				};
				rightThumb.DragStarted += (s, e) =>
				{
					isDragging = true;
					e.Handled = true;
				};
				rightThumb.DragCompleted += (s, e) =>
				{
					isDragging = false;
					e.Handled = true;
				};

				// When the clip already ends at the end of its source, the cursor shows only one
				// direction.
				AudioClipIsAtEndExtent(audioClip).Subscribe(x =>
				{
					rightThumb.Cursor = x ? Cursors.ScrollW : Cursors.ScrollWE;
				});

				var leftThumb = new Thumb();
				leftThumb.Width = 8;
 				leftThumb.HorizontalAlignment = HorizontalAlignment.Left;
				leftThumb.DragDelta += (s, e) =>
				{
					TimeSpan timeDelta = TimeSpan.FromSeconds(e.HorizontalChange / pps);
					TrimAudioClipStart(appModel, project, audioTrack, audioClip, timeDelta);
					e.Handled = true;
				};
				leftThumb.DragStarted += (s, e) =>
				{
					isDragging = true;
					e.Handled = true;
				};
				leftThumb.DragCompleted += (s, e) =>
				{
					isDragging = false;
					e.Handled = true;
				};
				// When the clip starts at the start of its source, the cursor shows only one
				// direction.
				AudioClipIsAtStartExtent(audioClip).Subscribe(x =>
					{
						leftThumb.Cursor = x ? Cursors.ScrollE : Cursors.ScrollWE;
					});

				containerGrid.Children.Add(bgRect);
				containerGrid.Children.Add(windowedImage);
				containerGrid.Children.Add(leftThumb);
				containerGrid.Children.Add(rightThumb);
				item.Content = containerGrid;

				// The drag data carries the clip id, its length and where in the item the mouse
				// grabbed it, which the track's DragOver and Drop handlers use. The item is hidden
				// while dragging. If the drag ends with no effect, the clip is removed from its
				// track.
				DetectDragStart.Subscribe(item, () =>
				{
					if (!isDragging)
					{
						var mouseXPos = Mouse.GetPosition(item).X;
						var dragData = new DataObject(typeof(AudioClipDragData), new AudioClipDragData(audioClipId, audioClip.SourceLength.Current, mouseXPos));
						var allowedEffects = DragDropEffects.Move;
						item.Visibility = Visibility.Hidden;
						var dragResult = DragDrop.DoDragDrop(item, dragData, allowedEffects);
						item.Visibility = Visibility.Visible;
						if (dragResult == DragDropEffects.None)
						{
							AudioCommands.RemoveAudioClip(project.CommandBuffer, audioTrack, audioClip);
						}
					}
				});
				return new AudioClipViewParts
				{
					ListBoxItem = item,
					ImageProxy = imageProxy,
				};
			}

			/// <summary>
			/// On a tie this returns a; Min below returns b.
			/// </summary>
			private static TimeSpan Max(TimeSpan a, TimeSpan b)
			{
				if (a >= b)
					return a;
				return b;
			}

			private static TimeSpan Min(TimeSpan a, TimeSpan b)
			{	
				if (a < b)
					return a;
				return b;
			}

			/// <summary>
			/// Moves the clip's left edge. StartTime, SourceStart and SourceLength all shift by the
			/// same delta, so the audio stays at the same place on the timeline. The delta is
			/// clamped so SourceStart stays at or above zero and SourceLength stays at or above
			/// MinClipLength. For example, SourceStart 1 s and delta −2 s clamp to −1 s.
			/// </summary>
			private static void TrimAudioClipStart(ApplicationModel appModel, Project project, AudioTrack track, AudioClip audioClip, TimeSpan delta)
			{
				TimeSpan timeDelta = Max(delta, -audioClip.SourceStart.Current);
				timeDelta = Min(timeDelta, audioClip.SourceLength.Current - AudioSettings.MinClipLength);

				TimeSpan oldStartTime = audioClip.StartTime.Current;
				TimeSpan oldSourceStart = audioClip.SourceStart.Current;
				TimeSpan oldSourceLength = audioClip.SourceLength.Current;

				// Tags the command with the operation and this clip. When the top command of the
				// buffer carries the same tag, the new command is applied between AppendBlock and
				// EndBlock.
				int hash = "TrimStart".GetHashCode() ^ audioClip.GetHashCode();
				bool startedNewBlock = project.CommandBuffer.Peek() is DelegateCommand && ((DelegateCommand)project.CommandBuffer.Peek()).HashTag == hash;
				if (startedNewBlock)
				{
					project.CommandBuffer.AppendBlock();
				}
				// The do action adds the delta, while the undo action sets back the three values
				// captured before it.
				project.CommandBuffer.Apply(new DelegateCommand(() =>
				{
					audioClip.StartTime.Current += timeDelta;
					audioClip.SourceStart.Current += timeDelta;
					audioClip.SourceLength.Current -= timeDelta;
				},
				() =>
				{
					audioClip.StartTime.Current = oldStartTime;
					audioClip.SourceStart.Current = oldSourceStart;
					audioClip.SourceLength.Current = oldSourceLength;

				}) { HashTag = hash});
				if (startedNewBlock)
				{
					project.CommandBuffer.EndBlock();
				}
			}

			/// <summary>
			/// Moves the clip's right edge by setting SourceLength to a clamped absolute value.
			/// </summary>
			private static void TrimAudioClipEnd(ApplicationModel appModel, Project project, AudioTrack track, AudioClip audioClip, TimeSpan delta)
			{
				TimeSpan clipDuration = audioClip.Source.GetDuration().Value;
				// Length is held between MinClipLength and what the source has left after the
				// clip's source start.
				TimeSpan desiredLength = Max(audioClip.SourceLength.Current + delta, AudioSettings.MinClipLength);
				// For example, with a 10 s source, SourceStart 2 s, length 7 s and delta +2 s, the
				// 9 s wanted is cut to 8 s.
				desiredLength = Min(desiredLength, clipDuration - audioClip.SourceStart.Current);

				int hash = "TrimEnd".GetHashCode() ^ audioClip.GetHashCode();
				TimeSpan oldLength = audioClip.SourceLength.Current;

				bool startedNewBlock = project.CommandBuffer.Peek() is DelegateCommand && ((DelegateCommand)project.CommandBuffer.Peek()).HashTag == hash;
				if (startedNewBlock)
				{
					project.CommandBuffer.AppendBlock();
				}

				// Both actions set absolute lengths, so undo does not depend on the clamped delta.
				project.CommandBuffer.Apply(new DelegateCommand(() =>
				{
					audioClip.SourceLength.Current = desiredLength;
				},
				() =>
				{
					audioClip.SourceLength.Current = oldLength;
				}) { HashTag = hash });

				if (startedNewBlock)
				{
					project.CommandBuffer.EndBlock();
				}


			}

			/// <summary>
			/// Builds the item for a recording in progress. Its Tag is −1, and it has no thumbs,
			/// selection border or drag support. Its left edge is fixed by the recording's start,
			/// and its width grows as the resource's duration grows.
			/// </summary>
			public static AudioClipViewParts BuildAudioRecordingView(IObservable<double> pixelsPerSecond, AudioRecordingState state)
			{
				var item = new ListBoxItem();
				item.Margin = new Thickness(0);
				item.Padding = new Thickness(0);
				item.Tag = -1;
				var containerGrid = new Grid();
				containerGrid.Height = 25;
				containerGrid.ClipToBounds = true;
				pixelsPerSecond.Select(pps => state.StartTime.TotalSeconds * pps).Subscribe(x =>
				{
					Canvas.SetLeft(item, x);
				});
				state.Resource.Duration.CombineLatest(pixelsPerSecond, (duration, pps) =>
				{
					return duration.TotalSeconds * pps;
				}).Subscribe(x =>
				{
					containerGrid.Width = x;
				});

				var windowedImage = new WindowedImage()
				{
					PageWidth = 256,
					PageHeight = 26,
				};

				var imageProxy = new PagedImageProxy((Bitmap buffer, int xOffset, int yOffset) =>
				{
					TimeSpan xOffsetTS = TimeSpan.FromSeconds(xOffset / RenderPixelsPerSecond);
					WaveformRendering.FillWaveformBitmap(buffer, 0, buffer.Width, xOffsetTS, RenderPixelsPerSecond,
						(int index) => index < state.Resource.SummaryData.Count ? state.Resource.SummaryData[index] : (byte)0);
				}
				);


				// The image width follows the recorded duration at the render scale, cut to whole
				// pixels.
				state.Resource.Duration.Select(duration => duration.TotalSeconds * RenderPixelsPerSecond).Subscribe(x =>
				{
					imageProxy.SourceWidth = (int)x;
				});

				imageProxy.SourceHeight = 25;
				windowedImage.Source = imageProxy;

				var bgRect = BuildAudioRecordingBackground();

				containerGrid.Children.Add(bgRect);
				containerGrid.Children.Add(windowedImage);
				item.Content = containerGrid;

				return new AudioClipViewParts
				{
					ListBoxItem = item,
					ImageProxy = imageProxy,
				};
			}


			/// <summary>
			/// True when the clip plays from the very start of its source.
			/// </summary>
			private static IObservable<bool> AudioClipIsAtStartExtent(AudioClip audioClip)
			{
				return audioClip.SourceStart.Select(x => x == TimeSpan.Zero);
			}

			/// <summary>
			/// The source duration is read once. The nullable comparison is false when the duration
			/// is unknown, and is true only when SourceLength equals the whole source duration.
			/// </summary>
			private static IObservable<bool> AudioClipIsAtEndExtent(AudioClip audioClip)
			{
				var duration = audioClip.Source.GetDuration();
				return audioClip.SourceLength.Select(x => x == duration);
			}       

			/// <summary>
			/// Clip background: a solid fill with a black border, which the selection handler
			/// recolours.
			/// </summary>
			private static Rectangle BuildAudioClipBackground()
			{
				var ret = new Rectangle
				{
					Stroke = Brushes.Black,
					StrokeThickness = 1,
				};

				var fillBrush = new SolidColorBrush(Color.FromRgb(179, 165, 211));
				ret.Fill = fillBrush;
				return ret;
			}

			/// <summary>
			/// Recording background: a vertical gradient fill with a black border.
			/// </summary>
			private static Rectangle BuildAudioRecordingBackground()
			{
				var ret = new Rectangle
				{
					Stroke = Brushes.Black,
					StrokeThickness = 1,
				};

				var fillBrush = new LinearGradientBrush();
				fillBrush.StartPoint = new Point(0, 0);
				fillBrush.EndPoint = new Point(0, 1);
				fillBrush.GradientStops.Add(new GradientStop(Color.FromRgb(68, 215, 112), 0.0));
				fillBrush.GradientStops.Add(new GradientStop(Color.FromRgb(29, 218, 63), 0.45));
				fillBrush.GradientStops.Add(new GradientStop(Color.FromRgb(12, 211, 64), 0.55));
				fillBrush.GradientStops.Add(new GradientStop(Color.FromRgb(16, 215, 55), 1.0));
				ret.Fill = fillBrush;
				return ret;
			}

			/// <summary>
			/// Source length at the render scale, cut to whole pixels for the image proxy.
			/// </summary>
			private static IObservable<int> AudioWaveformWidth(AudioClip audioClip)
			{
				return audioClip.SourceLength.Select(x =>
					(int)(x.TotalSeconds * RenderPixelsPerSecond));
			}

			/// <summary>
			/// Left edge in view pixels at the current zoom. For example, 3 s at 40 pps gives 120.
			/// </summary>
			private static IObservable<double> AudioClipLeftOffset(IObservable<double> pixelsPerSecond, AudioClip audioClip)
			{
				return audioClip.StartTime.CombineLatest(pixelsPerSecond, (startTime, pps) =>
					startTime.TotalSeconds * pps);
			}

			/// <summary>
			/// Width in view pixels, which is the clip's source length times the current zoom.
			/// </summary>
			private static IObservable<double> AudioClipWidth(IObservable<double> pixelsPerSecond, AudioClip audioClip)
			{
				return audioClip.SourceLength.CombineLatest(pixelsPerSecond, (length, pps) =>
					length.TotalSeconds * pps);
			}

		}
	}
