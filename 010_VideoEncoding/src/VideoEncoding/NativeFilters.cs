namespace VideoEncoding
{
    /// <summary>
    /// The encoder's native push source filter, which hands the bitmaps to the graph. The encoder
    /// only keeps a pointer to it; no member is called from managed code.
    /// </summary>
    internal struct CPushSourceBitmap
    {
    }

    /// <summary>
    /// The encoder's native audio source filter; held by pointer like CPushSourceBitmap.
    /// </summary>
    internal struct AudioSourceFilter
    {
    }
}
