/*
 * Part of the WindowsMediaLib stand-in (see Writer.cs): the functions that create its objects and
 * free a media type's format block.
 */
using System;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    public static class WMUtils
    {
        public static void WMCreateProfileManager(out IWMProfileManager ppProfileManager)
        {
            ppProfileManager = new ProfileManager();
        }

        /// <summary>
        /// pUnkCert is not looked at.
        /// </summary>
        public static void WMCreateWriter(IntPtr pUnkCert, out IWMWriter ppWriter)
        {
            ppWriter = (IWMWriter)ComObjects.Wrap(new Writer());
        }

        public static void FreeWMMediaType(AMMediaType mt)
        {
            if (mt.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mt.formatPtr);
            if (mt.unkPtr != IntPtr.Zero)
                Marshal.Release(mt.unkPtr);
            mt.formatPtr = IntPtr.Zero;
            mt.unkPtr = IntPtr.Zero;
            mt.formatSize = 0;
        }
    }
}
