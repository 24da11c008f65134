using System;
using System.Collections.Generic;
using System.Linq;

namespace ICanAnimate2.Model
{
    public static class TrackCommands
    {
        public static CommandBuffer DeleteTrack(this CommandBuffer commandBuffer, Clip clip, Track track, ApplicationModel appModel)
        {
            var index = clip.Tracks.IndexOf(track);
 
            commandBuffer.Apply(new DelegateCommand(
                                    () =>
                                    {
                                        clip.Tracks.Remove(track);
                                    },
                                    () =>
                                    {
                                        clip.Tracks.Insert(index, track);
                                    }
                                    ));
            return commandBuffer;
        }

        private static int InitialDrawingTrackLength(Clip clip)
        {
            return Math.Max(clip.Tracks.OfType<StopMotionTrack>().Select(x => x.Frames.Count).Max(), ApplicationDefaults.DefaultDrawingTrackLength);
        }

        public static CommandBuffer AddDrawingTrack(this CommandBuffer commandBuffer, Clip clip)
        {
            var track = new DrawingTrack(Track.AllocId());
            track.Length.Current = InitialDrawingTrackLength(clip);
            commandBuffer.Apply(new DelegateCommand(
                                    () => { clip.Tracks.Insert(0, track); },
                                    () => { clip.Tracks.Remove(track); }
                                    )
                );
            return commandBuffer;
        }

        public static CommandBuffer AddAudioTrack(this CommandBuffer commandBuffer, Clip clip)
        {
            var track = new AudioTrack(Track.AllocId());
            commandBuffer.Apply(new DelegateCommand(
                                    () => { clip.Tracks.Add(track); },
                                    () => { clip.Tracks.Remove(track); }
                                    )
                );
            return commandBuffer;
        }

        public static CommandBuffer AddTitlesTrack(this CommandBuffer commandBuffer, Clip clip, Project project)
        {
            var track = new MyTitlesTrack(Track.AllocId(), project);
            commandBuffer.Apply(new DelegateCommand(
                                    () => { clip.Tracks.Insert(0, track); },
                                    () => { clip.Tracks.Remove(track); }
                                    )
                );
            return commandBuffer;

        }

        public static CommandBuffer AddVideoTrack(this CommandBuffer commandBuffer, Project project, Clip clip,
            string filename, ApplicationModel appModel)
        {
            var projectResource = project.ImportVideoClip(filename);
            var track = new VideoTrack(Track.AllocId());
            var id = VideoTrack.AllocID();
            
            var duration = appModel.MediaRendering.VideoCache.GetDuration(projectResource.AbsolutePath);

            track.Clips.Insert(new
            {
                id = id,
                resource = projectResource,
                startTime = TimeSpan.Zero,
                sourceStart = TimeSpan.Zero,
                length = duration
            });
            commandBuffer.Apply(new DelegateCommand(
                                    () => { clip.InsertTrackAboveAudio(track); },
                                    () => { clip.Tracks.Remove(track); }
                                    ));
            return commandBuffer;
        }

        public static CommandBuffer AddBgImageTrack(this CommandBuffer commandBuffer, Clip clip, DrawingObject imageObject)
        {
            var track = new DrawingTrack(Track.AllocId());
            track.Length.Current = InitialDrawingTrackLength(clip);
            track.Objects.Add(imageObject);

            commandBuffer.Apply(new DelegateCommand(
                                    () => { clip.InsertTrackAboveAudio(track); },
                                    () => { clip.Tracks.Remove(track); }
                                    ));
            return commandBuffer;
        }
    }
}
