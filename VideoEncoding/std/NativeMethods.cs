namespace std
{
    /// <summary>
    /// The native C++ library's copy and initialise routines for the shadowed types. Nothing in
    /// this assembly makes these types; a copy takes the bytes and initialising clears the block,
    /// which leaves it empty.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        internal static void CopyNativeBlock(NativeBlock* target, NativeBlock* source)
        {
            *target = *source;
        }

        internal static void InitializeNativeBlock(NativeBlock* target, bool tidy, uint size)
        {
            *target = default(NativeBlock);
        }

        internal static void CopyNativeCell(NativeCell* target, NativeCell* source)
        {
            *target = *source;
        }

        internal static void CopyNativeHandle(NativeHandle* target, NativeHandle* source)
        {
            *target = *source;
        }
    }
}
