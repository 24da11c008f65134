/*
 * Declares the icon kinds, of which Shield is the only one.
 */
namespace ICanAnimate2.View
{
    public enum IconType
    {
        Shield
    }
}
