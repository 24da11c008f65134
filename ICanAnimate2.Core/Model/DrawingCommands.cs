using System;

namespace ICanAnimate2.Model
{
    public static class DrawingCommands
    {
        public static CommandBuffer AddDrawingObject(this CommandBuffer commandBuffer, DrawingObject drawingObject,
            DrawingTrack track, Action refreshView)
        {
            var hasUndone = false;
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                        {
                                            track.Objects.Add(drawingObject);
                                            if (refreshView != null) refreshView();
                                        },
                                    () =>
                                        {
                                            track.Objects.Remove(drawingObject);
                                            if (refreshView != null) refreshView();
                                            hasUndone = true;
                                        }));
            return commandBuffer;
        }

        public static CommandBuffer InsertDrawingObject(this CommandBuffer commandBuffer, DrawingObject drawingObject, int index,
           DrawingTrack track, Action refreshView)
        {
            var hasUndone = false;
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                    {
                                        track.Objects.Insert(index, drawingObject);
                                        if(hasUndone&&refreshView!=null)refreshView();
                                    },
                                    () =>
                                    {
                                        track.Objects.Remove(drawingObject);
                                        if (refreshView != null) refreshView();
                                        hasUndone = true;
                                    }));
            return commandBuffer;
        }

        public static CommandBuffer DeleteDrawingObject(this CommandBuffer commandBuffer, DrawingTrack track,
            DrawingObject drawingObject,
            Action undoView)
        {
            var index = track.Objects.IndexOf(drawingObject);
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                    {
                                        track.Objects.Remove(drawingObject);
                                        if (undoView != null) undoView();
                                    },
                                    () =>
                                    {
                                        track.Objects.Insert(index, drawingObject);
                                        if (undoView != null) undoView();
                                    }
                                    )
                );
            return commandBuffer;
        }

        public static CommandBuffer SetDrawingKeyframe(this CommandBuffer commandBuffer, DrawingObject drawingObject, DrawingKeyFrame keyFrame,
            int frameIndex, Action refreshView, bool forceAppend)
        {
            DrawingKeyFrame? oldKeyFrame = null;
            if (drawingObject.KeyFrames.ContainsKey(frameIndex)) oldKeyFrame = drawingObject.KeyFrames[frameIndex];
            commandBuffer.ApplyAppended(
                () =>
                {
                    drawingObject.KeyFrames[frameIndex] = keyFrame;
                    if (refreshView != null) refreshView();
                },
                () =>
                {
                    if (oldKeyFrame != null) drawingObject.KeyFrames[frameIndex] = oldKeyFrame.Value;
                    else drawingObject.KeyFrames.Remove(frameIndex);
                    if (refreshView != null) refreshView();

                },
                "SetDrawingKeyFrame",
                forceAppend
                );
            return commandBuffer;
        }
    }
}
