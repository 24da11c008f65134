/*
 * Stand-in for WindowsMediaLib, the .NET wrapper of the Windows Media Format SDK (not the real
 * thing: Windows Media Format can't be had here). It offers the calls the export code makes:
 * profiles with a small codec list (Profiles.cs), and this writer, which encodes nothing and
 * writes the samples it is given, unchanged, to the output file in this layout (little-endian):
 *
 *   header   the four ASCII bytes "WMSI"; int32 the number of inputs; then for each input, input 0
 *            first, its media type: majortype, subtype and formattype (16-byte GUIDs), int32 the
 *            size of the format block, and the format block (a WAVEFORMATEX or VIDEOINFOHEADER).
 *   records  one per WriteSample, in the order of the calls: int32 the input number, int64 the
 *            time stamp (100 ns units), int32 the sample flags (1 = clean point), int32 the
 *            sample's length, then that many bytes.
 *
 * BeginWriting writes the header, EndWriting closes the file. The inputs are the profile's
 * streams in the order they were added; each starts with its stream's media type. As with the
 * real writer, GetInputProps hands out a copy of an input's properties, and a media type set on
 * it reaches the input only when SetInputProps stores it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    class Writer : IWMWriter, IWMWriterAdvanced
    {
        List<InputProps> inputs = new List<InputProps>();
        string fileName;
        BinaryWriter file;
        bool liveSource;

        public void SetProfile(IWMProfile pProfile)
        {
            inputs = ((Profile)pProfile).Streams.Select(stream =>
            {
                var input = new InputProps();
                input.CopyFrom(stream);
                return input;
            }).ToList();
        }

        public void SetOutputFilename(string pwszFilename)
        {
            fileName = pwszFilename;
        }

        public void GetInputProps(int dwInputNum, out IWMInputMediaProps ppInput)
        {
            var input = new InputProps();
            input.CopyFrom(inputs[dwInputNum]);
            ppInput = input;
        }

        public void SetInputProps(int dwInputNum, IWMInputMediaProps pInput)
        {
            inputs[dwInputNum] = (InputProps)pInput;
        }

        public void SetLiveSource(bool fIsLiveSource)
        {
            liveSource = fIsLiveSource;
        }

        public void BeginWriting()
        {
            file = new BinaryWriter(File.Create(fileName));
            file.Write(Encoding.ASCII.GetBytes("WMSI"));
            file.Write(inputs.Count);
            foreach (var input in inputs)
                input.WriteTo(file);
        }

        public void EndWriting()
        {
            file.Dispose();
            file = null;
        }

        public void AllocateSample(int dwSampleSize, out INSSBuffer ppSample)
        {
            ppSample = (INSSBuffer)ComObjects.Wrap(new Sample(dwSampleSize));
        }

        public void WriteSample(int dwInputNum, long cnsSampleTime, SampleFlag dwFlags, INSSBuffer pSample)
        {
            var sample = (Sample)ComObjects.TargetOf(pSample);
            file.Write(dwInputNum);
            file.Write(cnsSampleTime);
            file.Write((int)dwFlags);
            file.Write(sample.Length);
            file.Write(sample.Data, 0, sample.Length);
        }
    }

    /// <summary>
    /// A sample's buffer: a pinned array, let go when the last reference to the sample is released.
    /// </summary>
    class Sample : INSSBuffer, IDisposable
    {
        public readonly byte[] Data;
        public int Length;
        GCHandle pin;

        public Sample(int size)
        {
            Data = new byte[size];
            pin = GCHandle.Alloc(Data, GCHandleType.Pinned);
        }

        public void SetLength(int dwLength)
        {
            if (dwLength < 0 || dwLength > Data.Length)
                throw new ArgumentOutOfRangeException(nameof(dwLength));
            Length = dwLength;
        }

        public void GetBuffer(out IntPtr ppdwBuffer)
        {
            ppdwBuffer = pin.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            pin.Free();
        }
    }
}
