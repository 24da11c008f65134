/*
 * Part of the DirectShow stand-in: the system device enumerator with one video capture device, a
 * stand-in camera (no real camera can be had here). The camera offers three 24-bit RGB formats
 * at 30 frames a second and computes each frame: colour bands that move from frame to frame,
 * shifted by the brightness setting. Its settings (brightness, contrast, saturation, gamma,
 * white balance) live with the device, so they carry over from one opening to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static DirectShow.Api;

namespace DirectShow
{
    internal sealed unsafe class SystemDeviceEnum : ComObject, ICreateDevEnum.Impl
    {
        /// <summary>
        /// S_FALSE and no enumerator when the category has no devices.
        /// </summary>
        public int CreateClassEnumerator(Guid clsidDeviceClass, IEnumMoniker** ppEnumMoniker, int dwFlags)
        {
            *ppEnumMoniker = null;
            if (clsidDeviceClass != CLSID_VideoInputDeviceCategory)
                return S_FALSE;
            *ppEnumMoniker = new Enumerator(new ComObject[] { new CameraMoniker() }).Interface<IEnumMoniker>();
            return S_OK;
        }
    }

    internal sealed unsafe class CameraMoniker : ComObject, IMoniker.Impl, IPropertyBag.Impl
    {
        public int BindToObject(void* pbc, IMoniker* pmkToLeft, Guid riidResult, void** ppvResult)
        {
            return new StandInCamera().QueryInterface(riidResult, ppvResult);
        }

        public int BindToStorage(void* pbc, IMoniker* pmkToLeft, Guid riid, void** ppvObj)
        {
            return QueryInterface(riid, ppvObj);
        }

        public int Read(string pszPropName, out object pVar)
        {
            pVar = pszPropName == "FriendlyName" ? StandInCamera.FriendlyName
                : pszPropName == "DevicePath" ? StandInCamera.DevicePath
                : null;
            return pVar == null ? E_INVALIDARG : S_OK;
        }
    }

    internal sealed unsafe class StandInCamera : SourceFilter, IAMVideoProcAmp.Impl
    {
        public const string FriendlyName = "Stand-in Camera";
        public const string DevicePath = @"\\?\stand-in#camera#0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
        const int CapsSize = 128;

        static readonly VideoFormat[] formats =
        {
            new VideoFormat(320, 240, 333333),
            new VideoFormat(640, 480, 333333),
            new VideoFormat(1280, 720, 333333),
        };

        sealed class Setting
        {
            public int Min, Max, Step, Default, Value;
            public bool CanBeAuto, IsAuto;
        }

        /// <summary>
        /// Keyed by the VideoProcAmp property number.
        /// </summary>
        static readonly Dictionary<int, Setting> settings = new Dictionary<int, Setting>
        {
            { 0, new Setting { Min = -64, Max = 64, Step = 1, Default = 0, Value = 0, CanBeAuto = true } },
            { 1, new Setting { Min = 0, Max = 100, Step = 1, Default = 50, Value = 50 } },
            { 3, new Setting { Min = 0, Max = 200, Step = 1, Default = 100, Value = 100 } },
            { 5, new Setting { Min = 100, Max = 300, Step = 10, Default = 100, Value = 100 } },
            { 7, new Setting { Min = 2800, Max = 6500, Step = 10, Default = 4600, Value = 4600, CanBeAuto = true, IsAuto = true } },
        };

        readonly CameraPin pin;
        MediaSample sample;
        long frame;

        public StandInCamera()
        {
            pin = new CameraPin(this);
        }

        protected override MediaFormat Format { get { return pin.Current; } }

        protected override MediaSample NextSample(WaitHandle stopping)
        {
            VideoFormat format = pin.Current;
            if (stopping.WaitOne(TimeSpan.FromTicks(format.AvgTimePerFrame)))
                return null;
            if (sample == null || sample.Size < format.ImageSize)
                sample = new MediaSample(format.ImageSize);

            int shift = (int)(frame * 4), brightness;
            lock (settings)
                brightness = settings[0].Value;
            for (int y = 0; y < Math.Abs(format.Height); y++)
            {
                byte* row = sample.Buffer + y * format.Stride;
                for (int x = 0; x < format.Width; x++)
                {
                    row[3 * x] = Shade(x + shift, brightness);
                    row[3 * x + 1] = Shade(y + shift, brightness);
                    row[3 * x + 2] = Shade(x + y - shift, brightness);
                }
            }
            sample.Length = format.ImageSize;
            sample.Start = frame * format.AvgTimePerFrame;
            frame++;
            return sample;
        }

        static byte Shade(int value, int brightness)
        {
            return (byte)Math.Max(0, Math.Min(255, (value & 255) + brightness));
        }

        public int GetRange(int Property, int* pMin, int* pMax, int* pSteppingDelta, int* pDefault, int* pCapsFlags)
        {
            Setting s;
            lock (settings)
            {
                if (!settings.TryGetValue(Property, out s))
                    return E_PROP_ID_UNSUPPORTED;
                *pMin = s.Min;
                *pMax = s.Max;
                *pSteppingDelta = s.Step;
                *pDefault = s.Default;
                *pCapsFlags = VideoProcAmp_Flags_Manual | (s.CanBeAuto ? VideoProcAmp_Flags_Auto : 0);
            }
            return S_OK;
        }

        /// <summary>
        /// In auto mode the camera picks the value itself, here its default.
        /// </summary>
        public int Set(int Property, int lValue, int Flags)
        {
            Setting s;
            lock (settings)
            {
                if (!settings.TryGetValue(Property, out s))
                    return E_PROP_ID_UNSUPPORTED;
                bool auto = (Flags & VideoProcAmp_Flags_Auto) != 0;
                if (auto ? !s.CanBeAuto : lValue < s.Min || lValue > s.Max)
                    return E_INVALIDARG;
                s.IsAuto = auto;
                s.Value = auto ? s.Default : lValue;
            }
            return S_OK;
        }

        public int Get(int Property, int* lValue, int* Flags)
        {
            Setting s;
            lock (settings)
            {
                if (!settings.TryGetValue(Property, out s))
                    return E_PROP_ID_UNSUPPORTED;
                *lValue = s.Value;
                *Flags = s.IsAuto ? VideoProcAmp_Flags_Auto : VideoProcAmp_Flags_Manual;
            }
            return S_OK;
        }

        /// <summary>
        /// The capture pin, where the formats are listed and chosen.
        /// </summary>
        sealed class CameraPin : Pin, IAMStreamConfig.Impl
        {
            public VideoFormat Current = formats[1];

            public CameraPin(StandInCamera owner)
                : base(owner, _PinDirection.PINDIR_OUTPUT, PIN_CATEGORY_CAPTURE, MEDIATYPE_Video)
            {
            }

            public int GetNumberOfCapabilities(int* piCount, int* piSize)
            {
                *piCount = formats.Length;
                *piSize = CapsSize;
                return S_OK;
            }

            /// <summary>
            /// The capabilities block is cleared and not filled in.
            /// </summary>
            public int GetStreamCaps(int iIndex, _AMMediaType** ppmt, byte* pSCC)
            {
                if (iIndex < 0 || iIndex >= formats.Length)
                    return S_FALSE;
                *ppmt = (_AMMediaType*)CoTaskMemAlloc(sizeof(_AMMediaType));
                formats[iIndex].ToMediaType(*ppmt);
                for (int i = 0; i < CapsSize; i++)
                    pSCC[i] = 0;
                return S_OK;
            }

            public int SetFormat(_AMMediaType* pmt)
            {
                if (Connected != null)
                    return VFW_E_ALREADY_CONNECTED;
                var wanted = VideoFormat.FromMediaType(pmt);
                var match = wanted == null ? null : formats.FirstOrDefault(x => x.Width == wanted.Width && x.Height == Math.Abs(wanted.Height));
                if (match == null)
                    return VFW_E_INVALIDMEDIATYPE;
                Current = match;
                return S_OK;
            }
        }
    }
}
