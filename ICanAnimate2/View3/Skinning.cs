/*
 * Supplies a black brush for menu header text, creating a new SolidColorBrush on every read.
 */
using System.Windows.Media;


namespace ICanAnimate2.View3
{
    public static class Skinning
    {
        public static Brush MenuHeaderForeground
        {
            get
            {
                return new SolidColorBrush(Colors.Black);
            }
        }
    }
}
