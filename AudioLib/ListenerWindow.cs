/*
 * Creates a native window with no visible style that receives device-change broadcasts filtered to
 * one device interface class and turns arrival and removal messages into the two callbacks. The
 * constructor creates the handle, fills a DEV_BROADCAST_DEVICEINTERFACE filter, copies it to
 * unmanaged memory, registers it for the window and frees the buffer. Messages reach WndProc
 * through the window's message handling, so the callbacks run on the thread that created the
 * window.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace AudioLib
{
    class ListenerWindow : NativeWindow
    {
        private readonly Action deviceAdded;
        private readonly Action deviceRemoved;

        public ListenerWindow(Action deviceAdded, Action deviceRemoved)
        {
            this.deviceAdded = deviceAdded;
            this.deviceRemoved = deviceRemoved;
            
            //ensure this is synced
            Application.EnableVisualStyles();

            var cp = new CreateParams();
            cp.ClassName = "Message";
            // The handle must exist before registration, because notifications are addressed to
            // it.
            CreateHandle(cp);

            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceinterface = new DEV_BROADCAST_DEVICEINTERFACE();
            int size = Marshal.SizeOf(devBroadcastDeviceinterface);
            // dbcc_size holds the marshalled size of the structure so the system can read the
            // filter correctly.
            devBroadcastDeviceinterface.dbcc_size = size;
            devBroadcastDeviceinterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            // Limits notifications to device interfaces of this class guid.
            devBroadcastDeviceinterface.dbcc_classguid = KSCATEGORY_CAPTURE;

            IntPtr devBroadcastDeviceInterfaceBuffer;
            devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(DEV_BROADCAST_DEVICEINTERFACE.Size);
            Marshal.StructureToPtr(devBroadcastDeviceinterface, devBroadcastDeviceInterfaceBuffer, false);

            NativeMethods.RegisterDeviceNotification(
                Handle,
                devBroadcastDeviceInterfaceBuffer,
                DEVICE_NOTIFY_WINDOW_HANDLE);

            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }

        [StructLayout(LayoutKind.Sequential)]
        struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;

            /// <summary>
            /// Marshalled size, used to allocate the unmanaged copy of the filter.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
        };

        private static class NativeMethods
        {
            [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotificationW")]
            public static extern int RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int flags);
        }

        static readonly Guid KSCATEGORY_CAPTURE = new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");
        const int WM_DEVICECHANGE = 537;
        const int DBT_DEVICEARRIVAL = 32768;
        const int DBT_DEVICEREMOVECOMPLETE = 32772;
        const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so default processing happens for every message before
            // any callback.
            base.WndProc(ref m);
            if (m.Msg == WM_DEVICECHANGE)
            {
                // For WM_DEVICECHANGE the event kind is in WParam; kinds other than arrival and
                // removal are ignored.
                if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL)
                {
                    deviceAdded();
                }
                else if (m.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
                {
                    deviceRemoved();
                }
            }
        }
    }
}
