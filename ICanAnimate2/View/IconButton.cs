using System.Windows.Controls;

namespace ICanAnimate2.View
{
    /// <summary>
    /// The tool buttons of the clips screen.
    /// </summary>
    public class IconButton : Button
    {
    }
}
