using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using VideoEncoding;
using static DirectShow.Api;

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

        #region Construction
        /// <summary>
        /// Lists the video and audio capture streams and asks, through a hidden window, to be told
        /// when capture devices are plugged in or unplugged.
        /// </summary>
        public DeviceEnumerator(ILogger logger)
        {
            this.logger = logger;
            videoDevices = new ObservableCollection<CaptureStream>(FindStreams(CLSID_VideoInputDeviceCategory));
            audioDevices = new ObservableCollection<CaptureStream>(FindStreams(CLSID_AudioInputDeviceCategory));

            try
            {
                window = new InvisibleWindow(WndProc);

                NativeMethods.DEV_BROADCAST_DEVICEINTERFACE filter = new NativeMethods.DEV_BROADCAST_DEVICEINTERFACE();
                filter.dbcc_size = sizeof(NativeMethods.DEV_BROADCAST_DEVICEINTERFACE);
                filter.dbcc_devicetype = NativeMethods.DBT_DEVTYP_DEVICEINTERFACE;
                filter.dbcc_classguid = NativeMethods.KSCATEGORY_CAPTURE;
                hdevnotify = NativeMethods.RegisterDeviceNotification(window.Handle, &filter, NativeMethods.DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            catch (Exception e)
            {
                // Without a window system (no display) the lists stay as found here.
                logger.LogException(e);
            }
        }

        /// <summary>
        /// Makes a stream of each device in the category.
        /// </summary>
        List<CaptureStream> FindStreams(Guid category)
        {
            var streams = new List<CaptureStream>();
            ICreateDevEnum* devEnum;
            IEnumMoniker* monikers;
            IMoniker* moniker;

            Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_SystemDeviceEnum, null, CLSCTX_INPROC_SERVER, IID_ICreateDevEnum, (void**)&devEnum));
            try
            {
                // S_FALSE, with no enumerator, means that the category is empty.
                if (devEnum->CreateClassEnumerator(category, &monikers, 0) != S_OK)
                    return streams;

                while (monikers->Next(1, &moniker, null) == S_OK)
                {
                    try
                    {
                        // The stream keeps the moniker's reference.
                        var stream = new CaptureStream(moniker, 0);
                        streams.Add(stream);
                        logger.LogInfo("Found capture device " + stream.FriendlyName);
                    }
                    catch (Exception e)
                    {
                        moniker->Release();
                        logger.LogException(e);
                    }
                }
                monikers->Release();
            }
            finally
            {
                devEnum->Release();
            }
            return streams;
        }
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

        void WndProc(uint msg, uint wParam, int lParam)
        {
            if (msg != NativeMethods.WM_DEVICECHANGE)
                return;

            if (wParam == NativeMethods.DBT_DEVICEARRIVAL)
            {
                DoAdd(videoDevices, FindStreams(CLSID_VideoInputDeviceCategory));
                DoAdd(audioDevices, FindStreams(CLSID_AudioInputDeviceCategory));
            }
            else if (wParam == NativeMethods.DBT_DEVICEREMOVECOMPLETE && lParam != 0)
            {
                var broadcast = (NativeMethods.DEV_BROADCAST_DEVICEINTERFACE*)lParam;
                if (broadcast->dbcc_devicetype == NativeMethods.DBT_DEVTYP_DEVICEINTERFACE)
                    DeviceRemoved(new string(&broadcast->dbcc_name));
            }
        }

        void DoAdd(ObservableCollection<CaptureStream> collection, List<CaptureStream> found)
        {
            // Streams of devices already listed are made again by FindStreams and dropped here.
            foreach (CaptureStream stream in found)
            {
                if (collection.Any(x => DevicePathsAreEqual(x.Path, stream.Path)))
                    stream.Dispose();
                else
                    collection.Add(stream);
            }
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
                NativeMethods.UnregisterDeviceNotification(hdevnotify);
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
                NativeMethods.UnregisterDeviceNotification(hdevnotify);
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
