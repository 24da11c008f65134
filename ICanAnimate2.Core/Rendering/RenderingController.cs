/*
 * An empty class that holds no state and does nothing.
 */
namespace ICanAnimate2.Rendering
{
    public class RenderingController
    {
        public RenderingController()
        {
        }
    }
}
