/*
 * Pairs a byte array with a count of its bytes.
 */
using System;

namespace VideoEncoding
{
    public class MediaBuffer
    {
        public MediaBuffer()
        {

        }

        public byte[] data;

        public Int32 numBytes;
    }
}
