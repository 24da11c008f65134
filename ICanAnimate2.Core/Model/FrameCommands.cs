using System;
using System.Collections.Generic;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
    public static class FrameCommands
    {
        public static Frame AddFrame(this CommandBuffer commandBuffer, Frame frame, Project project, StopMotionTrack track, int insertIndex,
            ViewState viewState)
        {
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                    {
                                        track.Frames.Insert(insertIndex, frame);
                                    },
                                    () =>
                                    {
                                        var selectedTrackFrame =
                                            viewState.SelectedTimelineItems.FirstOrDefault(x => x.Object == frame);
                                        if (selectedTrackFrame != null)
                                        {
                                            var desiredIndex = track.Frames.IndexOf(frame);

                                            // if last frame just deleted, the thing will range check automatically
                                            // so we must too so that we compare to the right thing.
                                            if (desiredIndex >= track.Frames.Count - 1) desiredIndex = track.Frames.Count - 2;
                                            if (track.Frames.Count > 1 &&
                                                !viewState.SelectedTimelineItems.Any(
                                                    x => x.Object == track.Frames[desiredIndex]))
                                            {
                                                var newSelected =
                                                    new SelectedTimelineObject(track, track.Frames[desiredIndex]);
                                                viewState.SelectedTimelineItems.ChangesIn.OnNext(
                                                    new SetDelta(Enumerable.Repeat(newSelected, 1),
                                                                   Enumerable.Repeat(selectedTrackFrame, 1)));
                                            }
                                            else
                                            {
                                                viewState.SelectedTimelineItems.ChangesIn.OnNext(
                                                    SetDelta.SingleRemoved(selectedTrackFrame));
                                            }
                                        }
                                        track.Frames.Remove(frame);
                                    }
                                    )
                                    );
            return frame;
        }

        public static CommandBuffer InsertExistingFrame(this CommandBuffer commandBuffer, Frame frame,
            StopMotionTrack track, int insertIndex, ApplicationModel appModel)
        {
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                    {
                                        track.Frames.Insert(insertIndex, frame);
                                        for (int i = 0; i < track.Frames.Count; ++i)
                                            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                                    },
                                    () =>
                                    {
                                        track.Frames.Remove(frame);
                                        for (int i = 0; i < track.Frames.Count; ++i)
                                            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                                    })
                );
            return commandBuffer;
        }

        public static Frame AddFrame(this CommandBuffer commandBuffer, Frame frame, Project project, Clip clip,
            ViewState viewState)
        {
            var track = GetFirstStopMotionTrack(clip);
            if (track != null) return AddFrame(commandBuffer, frame, project, track, track.Frames.Count, viewState);
            return null;
        }

        public static StopMotionTrack GetFirstStopMotionTrack(Clip clip)
        {
            foreach(var track in clip.Tracks) if(track is StopMotionTrack) return (StopMotionTrack)track;
            return null;
        }

        public static CommandBuffer DeleteFrame(this CommandBuffer commandBuffer, ApplicationModel appModel,
            StopMotionTrack track, Frame frame)
        {
            var frameIndex = track.Frames.IndexOf(frame);
            if (frameIndex >= 0)
            {
                commandBuffer.Apply(new DelegateCommand(
                                        () =>
                                        {
                                            track.Frames.Remove(frame);
                                            for (int i = 0; i < track.Frames.Count; ++i)
                                                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                                        },
                                        () =>
                                        {
                                            track.Frames.Insert(frameIndex, frame);
                                            for (int i = 0; i < track.Frames.Count; ++i)
                                                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                                        }
                                        )
                                        );
            }
            return commandBuffer;
        }

        public static CommandBuffer SetChromaKey(this CommandBuffer commandBuffer, Frame frame,
            ChromaKeySettings newSettings)
        {
            var oldSettings = frame.ChromaKeySettings.Current;
            var cmd = new ChromaKeyCommand(
                () => { frame.ChromaKeySettings.Current = newSettings; },
                () => { frame.ChromaKeySettings.Current = oldSettings; })
            {
                Frame = frame,
                Settings = newSettings
            };

            var previous = commandBuffer.Peek() as ChromaKeyCommand;
            if (previous != null && previous.Frame == frame)
            {
                if (previous.Settings.Tolerance != newSettings.Tolerance ||
                    previous.Settings.Smoothing != newSettings.Smoothing)
                {
                    // if either of the slider values were changed we want to
                    // chunk the changes together with the previous ones.
                    commandBuffer.AppendBlock();
                    commandBuffer.Apply(cmd);
                    commandBuffer.EndBlock();
                }
                else
                {
                    commandBuffer.Apply(cmd);
                }
            }
            else commandBuffer.Apply(cmd);
            return commandBuffer;
        }

        private class ChromaKeyCommand : DelegateCommand
        {
            public ChromaKeyCommand(Action applyAction, Action undoAction)
                : base(applyAction, undoAction)
            {
            }

            public Frame Frame { get; set; }
            public ChromaKeySettings Settings { get; set; }
        }

        public static CommandBuffer TransformPolygonMask(this CommandBuffer commandBuffer, PolygonMaskShape shape, Matrix transform)
        {
            var oldPoints = shape.Points.ToList();
            var alreadyChunked = commandBuffer.Peek() is DelegateCommand &&
                ((DelegateCommand)commandBuffer.Peek()).HashTag == shape.GetHashCode();
            if (alreadyChunked) commandBuffer.AppendBlock();
            commandBuffer.Apply(new DelegateCommand(
                () =>
                {
                    for (var i = 0; i < shape.Points.Count; ++i)
                        shape.Points[i] = System.Windows.Point.Multiply(shape.Points[i], transform);
                },
                () =>
                {
                    shape.Points.Clear();
                    shape.Points.AddRange(oldPoints);
                }
                ) { HashTag = shape.GetHashCode() });
            if (alreadyChunked) commandBuffer.EndBlock();
            return commandBuffer;
        }

        public static CommandBuffer AddPolygonMask(this CommandBuffer commandBuffer, Frame frame,
            PolygonMaskShape shape, Action refreshView)
        {
            var hasUndone = false;
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                    {
                                        frame.MaskShapes.Add(shape);
                                        if (hasUndone && refreshView != null) refreshView();
                                    },
                                    () =>
                                    {
                                        frame.MaskShapes.Remove(shape);
                                        if (refreshView != null) refreshView();
                                        hasUndone = true;
                                    }));
            return commandBuffer;
        }

        public static CommandBuffer DeleteMaskShape(this CommandBuffer commandBuffer, Frame frame,
            MaskShape shape,
            Action undoView)
        {
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                    {
                                        frame.MaskShapes.Remove(shape);
                                    },
                                    () =>
                                    {
                                        frame.MaskShapes.Add(shape);
                                        if (undoView != null) undoView();
                                    }
                                    )
                );
            return commandBuffer;
        }
    }
}
