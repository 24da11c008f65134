/*
 * Keeps one AudioFile per full path and routes recording, duration and level requests through the
 * shared Devices instance created once in the constructor. Every public call that takes a filename
 * runs it through Canonicalize first, so relative and absolute spellings of the same file share
 * one dictionary key. Recordings are registered by StartRecording, and stored files are opened on
 * demand by OpenForReading. GetFileDuration prefers a cached entry over reading the file from
 * disk. Flush and StopRecording dispose entries before dropping them.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using AudioLib.AudioDevices;
using System.IO;


namespace AudioLib
{
    public class AudioController
    {
        Devices devices;
        /// <summary>
        /// Entries are either RecordingFile or StoredFile; the controller owns them, so every
        /// removal goes together with Dispose.
        /// </summary>
        Dictionary<string, AudioFile> files = new Dictionary<string, AudioFile>();

        public AudioController()
        {
            devices = new Devices();
        }

        public Devices Devices()
        {
            return devices;
        }

        string Canonicalize(string filename)
        {
            //convert to full path
            return Path.GetFullPath(filename);
        }

        AudioFile OpenForReading(string canonicalFilename)
        {
            // Expects a name already passed through Canonicalize; a non-canonical spelling would
            // get a second entry for the same file.
            if (files.ContainsKey(canonicalFilename))
            {
                return files[canonicalFilename];
            }
            AudioFile f = new StoredFile(canonicalFilename);
            files.Add(canonicalFilename, f);
            return f;
        }

        public void Flush()
        {
            foreach (AudioFile af in files.Values)
            {
                af.Dispose();
            }
            files.Clear();
        }      

        public IDisposable ListenForVolumeChanges(int deviceIndex, VolumeChanged listener)
        {
            // The returned processor is the only handle to the subscription, since the controller
            // keeps no reference to it; disposing it is how the caller stops the listener.
            SignalVolumeProcessor vp = new SignalVolumeProcessor(devices, deviceIndex);
            vp.SignalVolumeChanged += listener;
            return vp;
        }

        public void StartRecording(int deviceIndex, string filename, LengthChanged listener)
        {
            filename = Canonicalize(filename);
            // RecordingFile asks Devices to start delivering buffers inside its constructor, so
            // capture is requested before the entry is stored.
            RecordingFile rf = new RecordingFile(filename, devices, deviceIndex);
            rf.LengthChanged += listener;
            // Starting again on the same path takes over that key, so StopRecording and
            // GetFileDuration reach the newest recorder; the entry it replaces is disposed.
            if (files.ContainsKey(filename))
                files[filename].Dispose();
            files[filename] = rf;
        }

        public void StopRecording(string filename)
        {
            filename = Canonicalize(filename);
            if (files.ContainsKey(filename))
            {
                files[filename].Dispose();
                files.Remove(filename);
            }
        }

        public Option<TimeSpan> GetFileDuration(string filename)
        {
            filename = Canonicalize(filename);
            if (files.ContainsKey(filename))
            {
                // For a recording in progress this is the length counted from bytes received so
                // far; paths not in the dictionary fall through to reading the file, which yields
                // None on any failure.
                return files[filename].GetDuration();
            }
            else
            {
                return AudioFileInspector.GetDuration(filename);
            }
        }
    }
}
