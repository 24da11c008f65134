using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using MediaCapture;
using Xunit;

namespace ICanAnimate2.Tests.Media
{
    public class MediaCaptureTests
    {
        class ListLogger : ILogger
        {
            public readonly List<string> Messages = new List<string>();
            public void LogInfo(string message) { Messages.Add(message); }
            public void LogError(string message) { Messages.Add(message); }
            public void LogException(Exception exception) { Messages.Add(exception.Message); }
        }

        static byte[] Pixels(Bitmap bitmap)
        {
            var bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            var bytes = new byte[bits.Stride * bits.Height];
            Marshal.Copy(bits.Scan0, bytes, 0, bytes.Length);
            bitmap.UnlockBits(bits);
            return bytes;
        }

        [Fact]
        public void DeviceListHoldsTheCameraWithItsFormats()
        {
            var logger = new ListLogger();
            using (var devices = new DeviceEnumerator(logger))
            {
                CaptureStream camera = Assert.Single(devices.VideoDevices);
                Assert.Contains(new StreamFormat(320, 240, 0), camera.SupportedFormats);
                Assert.Contains(new StreamFormat(640, 480, 0), camera.SupportedFormats);
                Assert.Empty(devices.AudioDevices);
                Assert.Contains(logger.Messages, x => x.Contains(camera.FriendlyName));
            }
        }

        [Fact]
        public void ChosenFormatDeliversChangingFramesOfThatSize()
        {
            var frames = new List<byte[]>();
            var sizes = new List<Tuple<int, int, int, int>>();
            var twoFrames = new ManualResetEventSlim();
            using (var devices = new DeviceEnumerator(new ListLogger()))
            using (var capture = new VideoCapture(devices.VideoDevices[0], new StreamFormat(320, 240, 0)))
            {
                capture.SampleCaptured += buffer =>
                {
                    lock (frames)
                    {
                        if (frames.Count == 2)
                            return;
                        using (var bitmap = new Bitmap(buffer.MediaWidth, buffer.MediaHeight, PixelFormat.Format24bppRgb))
                        {
                            buffer.CopyTo(bitmap);
                            frames.Add(Pixels(bitmap));
                        }
                        sizes.Add(Tuple.Create(buffer.MediaWidth, buffer.MediaHeight, buffer.XAspect, buffer.YAspect));
                        if (frames.Count == 2)
                            twoFrames.Set();
                    }
                };
                Assert.True(twoFrames.Wait(TimeSpan.FromSeconds(10)));
            }
            Assert.All(sizes, x => Assert.Equal(Tuple.Create(320, 240), Tuple.Create(x.Item1, x.Item2)));
            Assert.All(sizes, x => Assert.Equal(320 * x.Item4, 240 * x.Item3));
            Assert.NotEqual(frames[0], frames[1]);
            Assert.Contains(frames[0], x => x != 0);
        }

        [Fact]
        public void PropertyIsSetReadBackAndSetToAuto()
        {
            using (var devices = new DeviceEnumerator(new ListLogger()))
            using (var capture = new VideoCapture(devices.VideoDevices[0], null))
            {
                PropertyRange range = capture.GetPropertyRange(DeviceProperty.Brightness);
                Assert.True(range.IsSupported);
                Assert.True(range.CanBeAuto);
                Assert.False(capture.GetPropertyRange(DeviceProperty.Hue).IsSupported);

                int value = range.Minimum + range.SteppingDelta;
                capture.SetPropertyState(DeviceProperty.Brightness, new PropertyState(value, false));
                PropertyState state = capture.GetPropertyState(DeviceProperty.Brightness);
                Assert.Equal(value, state.Value);
                Assert.False(state.IsAuto);

                capture.SetPropertyState(DeviceProperty.Brightness, new PropertyState(range.Default, true));
                Assert.True(capture.GetPropertyState(DeviceProperty.Brightness).IsAuto);
            }
        }
    }
}
