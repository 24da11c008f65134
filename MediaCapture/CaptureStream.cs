using System;
using System.Collections.Generic;

namespace MediaCapture
{
    /// <summary>
    /// Represents a still or streaming video or audio input.
    /// </summary>
    public unsafe partial class CaptureStream : IDisposable
    {
        #region Members
        /// <summary>
        /// This is a raw COM pointer. It is not tracked by the garbage collector and lives until
        /// this stream is disposed.
        /// </summary>
        IMoniker *moniker;
        int streamNum;
        string path;
        string friendlyName;
        bool supportsInterleaved;
        bool supportsVideo;
        bool supportsAudio;
        List<StreamFormat> supportedFormats;
        #endregion

        #region Internal properties
        /// <summary>
        /// A reference to the stream's moniker.
        /// </summary>
        internal IMoniker *Moniker
        {
            get { return moniker; }
        }

        /// <summary>
        /// An arbitrary number used to identify the stream among its peers.
        /// This value is typically 0.
        /// </summary>
        internal int StreamNum
        {
            get { return streamNum; }
        }

        /// <summary>
        /// The unique identifier or this stream.
        /// </summary>
        internal string Path
        {
            // DeviceEnumerator matches this against removal notifications. Text before the first
            // backslash is ignored and case does not matter.
            get { return path; }
        }

        /// <summary>
        /// Gets a value indicating if the associated capture device naturally supports
        /// interleaved video and audio.
        /// </summary>
        internal bool SupportsInterleaved
        {
            get { return supportsInterleaved; }
        }

        /// <summary>
        /// Gets a value indicating if the associated capture device supports video.
        /// </summary>
        internal bool SupportsVideo
        {
            get { return supportsVideo; }
        }

        /// <summary>
        /// Gets a value indicating if the associated capture device supports audio.
        /// </summary>
        internal bool SupportsAudio
        {
            get { return supportsAudio; }
        }
        #endregion

        /// <summary>
        /// Returns a string containing the stream's friendly name.
        /// </summary>
        public override string ToString()
        {
            // Returning the friendly name lets a stream placed directly in a list control display
            // as that name.
            return friendlyName;
        }

        #region Public properties
        /// <summary>
        /// Gets the user-visible name; e.g. "Logitech Webcam C600".
        /// </summary>
        public string FriendlyName
        {
            get { return friendlyName; }
        }
        #endregion

        /// <summary>
        /// Gets a collection of the media formats that are natively supported 
        /// by the associated capture device.
        /// </summary>
        public StreamFormat[] SupportedFormats
        {            
            // Each call returns a new array copy. Callers can change the array without affecting
            // the stored list, but every read allocates.
            get { return supportedFormats.ToArray(); }
        }

        /// <summary>
        /// Releases the unmanaged resources allocated by the object.
        /// </summary>
        public void Dispose()
        {
            // DeviceEnumerator calls this when the stream's device is unplugged, so a stream taken
            // from its collections may be disposed at any time afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
