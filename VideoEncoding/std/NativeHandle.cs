/*
 * A native-layout value type that copies itself only through a native helper, given the
 * destination first and then the source.
 */
using System.Runtime.CompilerServices;


namespace std
{
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    [NativeCppClass]
    internal struct NativeHandle
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeHandle* target, NativeHandle* source)
        {
            NativeMethods.CopyNativeHandle(target, source);
        }
    }

}
