namespace ICanAnimate2.Model
{
    public class RemoveAudioClipCommand : Command
    {
        private AudioTrack track;
        public AudioClip Clip { get; private set; }

        public RemoveAudioClipCommand(AudioTrack track, AudioClip clip)
        {
            this.track = track;
            Clip = clip;
        }

        public override void Apply()
        {
            track.AudioClips.Remove(Clip);
        }

        public override void Undo()
        {
            track.InsertAudioClip(Clip);
        }
    }

    public static class AudioCommands
    {
        public static CommandBuffer AddAudioClip(this CommandBuffer commandBuffer, AudioTrack track, AudioClip clip)
        {
            commandBuffer.Apply(new DelegateCommand(
                                    () => { track.InsertAudioClip(clip); },
                                    () => { track.AudioClips.Remove(clip); }));
            return commandBuffer;
        }

        public static CommandBuffer RemoveAudioClip(this CommandBuffer commandBuffer, AudioTrack track, AudioClip clip)
        {
            commandBuffer.Apply(new RemoveAudioClipCommand(track, clip));
            return commandBuffer;
        }
    }
}
