/*
 * Holds two small helpers: a disposable that runs an action at most once, and the call that
 * listens for device arrival and removal for as long as a cancellation token lives.
 */
using System;
using System.Threading;

namespace AudioLib
{
    using global::NAudio.Wave;

    class DelegateDisposable : IDisposable
    {
        private bool disposed;
        private Action disposeFunc;

        public DelegateDisposable(Action disposeFunc)
        {
            this.disposeFunc = disposeFunc;
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls run the action only the first time.
            if (!disposed)
            {
                disposed = true;
                disposeFunc();
            }
        }
    }

    public static class DeviceMessageListener
    {
        public static void Listen(CancellationToken lifetime, Action onDeviceAdded, Action onDeviceRemoved)
        {
            ListenerWindow lw = new ListenerWindow(onDeviceAdded, onDeviceRemoved);
            // Cancelling the token destroys the window's handle, which ends the notifications.
            lifetime.Register(lw.DestroyHandle);
        }
    }

}
