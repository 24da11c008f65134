/*
 * Wraps a capture stream and takes a snapshot of its supported formats as CaptureInputFormat
 * values at construction. Equality and hashing defer to the wrapped stream, so two wrappers around
 * equal streams compare equal. Dispose releases the stream and clears the field. FriendlyName,
 * ToString, Equals and GetHashCode all dereference the stream, so use them only before Dispose.
 */
using System;
using MediaCapture;
using System.Linq;

namespace ICanAnimate2.Model
{
    public class CaptureInput : IDisposable
    {
        CaptureStream stream;
        
        public CaptureInput(CaptureStream stream)
        {
            this.stream = stream;

            // The formats are copied once, so the array stays usable after Dispose.
            SupportedFormats = stream.SupportedFormats.Select(x => new CaptureInputFormat(x.Width, x.Height, x.Compression)).ToArray();
        }

        internal CaptureStream Stream
        {
            get
            {
                return stream;
            }
        }

        public override bool Equals(object obj)
        {
            if (! (obj is CaptureInput))
            {
                return false;
            }
            var x = (CaptureInput)obj;
            return stream.Equals(x.stream);
        }

        public override int GetHashCode()
        {
            return stream.GetHashCode();
        }

        public void Dispose()
        {
            // Clearing the field makes calls after the first do nothing.
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        public override string ToString()
        {
            return FriendlyName;
        }

        public string FriendlyName
        {
            get
            {
                return stream.FriendlyName;
            }
        }

        public CaptureInputFormat[] SupportedFormats { get; private set; }
    }

    /// <summary>
    /// Immutable value: Width, Height and Compression are set only by the constructor, and the
    /// default instance has all three at zero.
    /// </summary>
    public struct CaptureInputFormat
    {
        public int Compression { get; private set; }

        public int Height { get; private set; }


        public int Width { get; private set; }

        public CaptureInputFormat(int width, int height, int compression) : this()
        {
            Width = width;
            Height = height;
            Compression = compression;
        }
    }
}
