using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.Model;
using ICanAnimate2.View;

namespace ICanAnimate2.View2
{
    /// <summary>
    /// This delegate returns the IndexEntries that were dragged and the index where they were dropped.
    /// </summary>
    public delegate void FrameDragCompletedDelegate(int sourceTrackId, IEnumerable<int> sourceIndices, int dropIndexAfterRemove);

    public interface IUIValue
    {
        /// <summary>
        /// Byte, string, bool or TimeSpan
        /// </summary>
        void Set(object value);

        /// <summary>
        /// Disposable watcher
        /// </summary>
        IDisposable OnUserChange(Action action);
    }
}
