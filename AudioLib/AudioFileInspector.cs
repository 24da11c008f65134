/*
 * Answers whether a file can be decoded and how long it lasts, choosing the mp3 or wav reader from
 * the extension alone. Each reader is disposed as soon as its TotalTime has been taken, and any
 * failure becomes None or false instead of an exception. The stream-based ReadDuration always
 * rewinds its stream to position 0, so a caller can inspect a stream and then hand it to a player.
 */
using System;
using System.IO;
using NAudio.Wave;


namespace AudioLib
{
    public static class AudioFileInspector
    {
        public static Option<TimeSpan> GetDuration(string filename)
        {
            try
            {
                // The extension check ignores case, so "Song.MP3" counts as mp3; any other
                // extension gives None without opening the file.
                if (filename.ToLowerInvariant().EndsWith(".mp3"))
                {
                    var f = new Mp3FileReader(filename);
                    TimeSpan duration = f.TotalTime;
                    f.Dispose();
                    return new Some<TimeSpan>(duration);
                }
                else if (filename.ToLowerInvariant().EndsWith(".wav"))
                {
                    var f = new WaveFileReader(filename);
                    TimeSpan duration = f.TotalTime;
                    f.Dispose();
                    return new Some<TimeSpan>(duration);
                }

                return new None<TimeSpan>();
            }
            catch
            {
                // Missing, locked or undecodable files all end here.
                return new None<TimeSpan>();
            }
        }

        /// <summary>
        /// Null means the extension is neither mp3 nor wav.
        /// </summary>
        static AudioType? TypeFromFilename(string filename)
        {
            if (filename.ToLowerInvariant().EndsWith(".mp3"))
            {
                return AudioType.MP3;
            }
            else if (filename.ToLowerInvariant().EndsWith(".wav"))
            {
                return AudioType.Wave;
            }
            else
                return null;
        }

        public static bool IsFileReadable(string filename)
        {
            try
            {
                var type = TypeFromFilename(filename);
                if (type == null)
                {
                    return false;
                }
                
                // Opened read-only and closed here after the check, whereas the Stream overload
                // leaves its stream open.
                var stream = new FileStream(filename, FileMode.Open, FileAccess.Read);                
                var dur = ReadDuration(stream, type.Value);
                stream.Close();
                stream.Dispose();
                return dur.IsSome;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The name is used only for its extension; the stream is left open and rewound.
        /// </summary>
        public static bool IsFileReadable(Stream stream, string filename)
        {
            var type = TypeFromFilename(filename);
            if (type == null)
            {
                return false;
            }
            var dur = ReadDuration(stream, type.Value);
            return dur.IsSome;
        }

        public static Option<TimeSpan> ReadDuration(Stream stream, AudioType type)
        {
            try
            {
                if (type == AudioType.MP3)
                {

                    var f = new Mp3FileReader(stream);
                    TimeSpan duration = f.TotalTime;
                    f.Dispose();
                    return new Some<TimeSpan>(duration);
                }
                else if (type == AudioType.Wave)
                {

                    var f = new WaveFileReader(stream);
                    TimeSpan duration = f.TotalTime;
                    f.Dispose();
                    return new Some<TimeSpan>(duration);
                }

                return new None<TimeSpan>();
            }
            catch
            {
                return new None<TimeSpan>();
            }
            finally
            {
                // Needs a seekable stream: this rewind runs outside the catch, so an exception
                // here reaches the caller.
                stream.Position = 0;
            }
        }
    }
}
