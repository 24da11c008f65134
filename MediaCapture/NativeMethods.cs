using System;
using System.Runtime.InteropServices;

namespace MediaCapture
{
    /// <summary>
    /// The module's imports from Windows: device change notifications and the property frame.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        internal const int WM_DEVICECHANGE = 0x0219;
        internal const int DBT_DEVICEARRIVAL = 0x8000;
        internal const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        internal const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        internal const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        internal static readonly Guid KSCATEGORY_CAPTURE = new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;
        }

        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotificationW")]
        internal static extern void* RegisterDeviceNotification(IntPtr hRecipient, void* notificationFilter, int flags);

        [DllImport("user32.dll")]
        internal static extern int UnregisterDeviceNotification(void* handle);

        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
        internal static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, string caption, int objects,
            void** ppUnk, int pages, Guid* pageClsids, int lcid, int reserved, IntPtr pvReserved);
    }
}
