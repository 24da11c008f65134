using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Interop;

namespace MediaCapture
{
    /// <summary>
    /// Generates collections of the various kinds of capture streams available on the 
    /// computer and notifies subscribers when associated devices are plugged in or unplugged.
    /// </summary>
    public unsafe class DeviceEnumerator : IDisposable
    {
        #region Members
        ILogger logger;
        InvisibleWindow window;
        void *hdevnotify;
        ObservableCollection<CaptureStream> videoDevices;
        ObservableCollection<CaptureStream> audioDevices;
        #endregion

        #region Event handlers
        void DoRemove(ObservableCollection<CaptureStream> collection, string path)
        {
            // Matches are gathered first because removing from an ObservableCollection while
            // enumerating it throws InvalidOperationException.
            var foundDevices = new List<CaptureStream>();

            foreach (CaptureStream stream in collection)
            {
                // Every matching entry is collected, so duplicates sharing a path are all removed.
                if (DevicePathsAreEqual(stream.Path, path))
                    foundDevices.Add(stream);
            }

            foreach (CaptureStream stream in foundDevices)
            {
                collection.Remove(stream);
                // Removed streams are disposed here, so holders must not use them after the
                // notification.
                stream.Dispose();
            }
        }

        private static bool DevicePathsAreEqual(string path1, string path2)
        {
            // Only the part from the first backslash is compared, case-insensitively; "ab\x"
            // equals "cd\X". A path with no backslash makes IndexOf return -1, and Substring then
            // throws ArgumentOutOfRangeException.
            path1 = path1.Substring(path1.IndexOf("\\"));
            path2 = path2.Substring(path2.IndexOf("\\"));
            return path1.Equals(path2, StringComparison.InvariantCultureIgnoreCase);
        }

        void DeviceRemoved(string path)
        {
            // The removed path is checked against both lists independently.
            DoRemove(videoDevices, path);
            DoRemove(audioDevices, path);
        }
        #endregion

        #region Dispose pattern
        void ReleaseUnmanagedResources()
        {
            // The null check and the reset below make unregistering happen at most once, whichever
            // dispose path runs first.
            if (hdevnotify != null)
            {
                Module1.UnregisterDeviceNotification(hdevnotify);
                hdevnotify = null;
            }
        }

        void ReleaseManagedResources()
        {
            // The window is disposed only if its type implements IDisposable.
            if (window is IDisposable)
                ((IDisposable)window).Dispose();

            if (hdevnotify != null)
            {
                Module1.UnregisterDeviceNotification(hdevnotify);
                hdevnotify = null;
            }
        }

        /// <summary>
        /// Releases the unmanaged resources allocated by the object.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // The managed path also unregisters the device notification, so one Dispose call
            // covers both.
            if (disposing)
            {
                ReleaseManagedResources();
            }
            else
            {
                ReleaseUnmanagedResources();
            }
        }

        /// <summary>
        /// Releases the unmanaged resources allocated by the object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets a collection of all available video streams.
        /// </summary>
        public ObservableCollection<CaptureStream> VideoDevices
        {
            get { return videoDevices; }
        }

        /// <summary>
        /// Gets a collection of all available audio streams.
        /// </summary>
        public ObservableCollection<CaptureStream> AudioDevices
        {
            get { return audioDevices; }
        }
        #endregion
    }
}
