namespace MediaCapture
{
    /// <summary>
    /// A frame size and compression that a capture device delivers. Compression is the bitmap
    /// compression code; 0 is uncompressed RGB.
    /// </summary>
    public struct StreamFormat
    {
        public StreamFormat(int width, int height, int compression)
        {
            Width = width;
            Height = height;
            Compression = compression;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int Compression { get; private set; }
    }
}
