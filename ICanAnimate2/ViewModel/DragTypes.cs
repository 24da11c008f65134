/*
 * Names drag kinds; only an imported audio clip is defined.
 */
namespace ICanAnimate2.ViewModel
{
    public enum DragTypes
    {
        ImportedAudioClip,
    }
}
