/*
 * A first-in first-out byte stream: Write appends at the back, Read takes from the front, and
 * Length is the number of bytes written but not yet read. It cannot seek.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AudioLib
{
    public class PipeStream : Stream
    {
        Queue<byte> data = new Queue<byte>();

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return data.Count; }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Returns fewer bytes than asked for when fewer are waiting, and 0 when the pipe is empty.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = Math.Min(count, data.Count);
            for (int i = 0; i < read; i++)
            {
                buffer[offset + i] = data.Dequeue();
            }
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                data.Enqueue(buffer[offset + i]);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
