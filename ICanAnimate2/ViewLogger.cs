using ICanAnimate2.Logging;

namespace ICanAnimate2
{
    /// <summary>
    /// The logger the views and controllers write to; the start sets it.
    /// </summary>
    public static class ViewLogger
    {
        public static ILogger Logger { get; set; }
    }
}
