/*
 * Declares a two-valued on/off enum and, in the second namespace, a drag-start delegate plus an
 * interface pairing a stream of set changes sent to the UI with an observer for changes coming
 * back.
 */
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.ReactiveModelView;
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ICanAnimate2.DebugConsole
{
    public enum OnOff
    {
        on,off
    }
}

namespace ICanAnimate2.ReactiveModelView
{
    #region Model interfaces

    public delegate DragStartData StartDragHandler(object sourceItem);

    public interface ISelectionPipe
    {
        IObservable<SetDelta> ToUI { get; }
        IObserver<SetDelta>   FromUI { get; }
    }

    #endregion
}
