/*
 * A native-layout value type whose copying is delegated to a native helper that takes the
 * destination and source pointers.
 */
using System.Runtime.CompilerServices;

namespace std
{
    [NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeCell
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeCell* target, NativeCell* source)
        {
            NativeMethods.CopyNativeCell(target, source);
        }
    }
}
