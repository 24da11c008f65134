/*
 * Reports which part of an element is visible inside its nearest ScrollViewer, and redraws the
 * element when that viewer scrolls. The work is TimelineLib's KVirtualScrollHelper; Dispose
 * unhooks the viewer.
 */
using System.Windows;
using TimelineLib;

namespace MvvmLib
{
    public class VirtualScrollHelper : KVirtualScrollHelper
    {
        public VirtualScrollHelper(FrameworkElement element)
            : base(element)
        {
        }
    }
}
