/*
 * A 28-byte sequential value type whose copying and initialization are handed to native helpers
 * that work on raw pointers.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    [Microsoft.VisualC.DebugInfoInPDB]
    [NativeCppClass]
    [UnsafeValueType]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeBlock
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeBlock* target, NativeBlock* source)
        {
            NativeMethods.CopyNativeBlock(target, source);
        }

        [SpecialName]
        public static unsafe void Initialize(NativeBlock* target)
        {
            // Both methods take pointers, so the caller owns the storage and must keep it fixed
            // during the call.
            NativeMethods.InitializeNativeBlock(target, true, 0u);
        }
    }
}
