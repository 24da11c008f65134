/*
 * Holds one application-wide object in a static, unsynchronized property.
 */
using System.Windows;

namespace ICanAnimate2
{
    public static class AppInternalClipboard
    {
        public static object Data { get; set; }
    }
}
