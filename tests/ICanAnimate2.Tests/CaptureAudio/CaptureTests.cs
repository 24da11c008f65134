using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using ICanAnimate2.Capture;
using ICanAnimate2.Logging;
using MediaCapture;
using Xunit;

namespace ICanAnimate2.Tests.CaptureAudio
{
    public class CaptureTests
    {
        static T Latest<T>(IObservable<T> stream)
        {
            T value = default(T);
            using (stream.Subscribe(x => value = x)) { }
            return value;
        }

        /// <summary>Waits until a frame of the given size arrives.</summary>
        static bool WaitForSize(List<Tuple<int, int>> sizes, int width, int height)
        {
            return SpinWait.SpinUntil(() => { lock (sizes) return sizes.Contains(Tuple.Create(width, height)); }, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void ModuleListsTheCameraPicksAFormatAndFramesArrive()
        {
            var sizes = new List<Tuple<int, int>>();
            var enable = new BehaviorSubject<bool>(true);
            var module = new CaptureModule(enable, Observable.Return(false), new MemoryLogger(),
                buffer => { lock (sizes) sizes.Add(Tuple.Create(buffer.MediaWidth, buffer.MediaHeight)); }, IntPtr.Zero);
            try
            {
                Assert.Equal(1, Latest(module.GetNumVideoDevices()));
                var camera = Assert.Single(Latest(module.GetDevices()));
                Assert.Equal("Stand-in Camera", camera.FriendlyName);
                Assert.Same(camera, Latest(module.GetCurrentDevice()));
                Assert.Equal(new[] { new StreamFormat(320, 240, 0), new StreamFormat(640, 480, 0), new StreamFormat(1280, 720, 0) },
                    Latest(module.GetFormats()));
                // The smallest format of at least 640x480 is chosen.
                Assert.Equal(new StreamFormat(640, 480, 0), Latest(module.GetCurrentFormat()));
                Assert.Equal(CameraStatus.On, Latest(module.GetCameraStatus()));
                Assert.True(WaitForSize(sizes, 640, 480));

                module.SetSelectedStreamFormat(new StreamFormat(320, 240, 0));
                Assert.Equal(new StreamFormat(320, 240, 0), Latest(module.GetCurrentFormat()));
                Assert.True(WaitForSize(sizes, 320, 240));

                enable.OnNext(false);
                Assert.Equal(CameraStatus.Off, Latest(module.GetCameraStatus()));
            }
            finally
            {
                module.Shutdown();
            }
        }

        [Fact]
        public void CameraPropertiesReachTheDevice()
        {
            var module = new CaptureModule(Observable.Return(true), Observable.Return(false), new MemoryLogger(), null, IntPtr.Zero);
            var changes = new List<Tuple<DeviceProperty, CameraPropertyState>>();
            try
            {
                module.GetCameraPropertyChanges().Subscribe(changes.Add);
                // Contrast runs 0..100 on the stand-in camera; white balance starts automatic.
                module.SetCameraProperty(DeviceProperty.Contrast, 0.25);
                module.SetCameraPropertyIsAuto(DeviceProperty.WhiteBalance, false);

                using (var capture = new VideoCapture(module.GetCurrentSelectedCaptureStream(), null))
                {
                    Assert.Equal(25, capture.GetPropertyState(DeviceProperty.Contrast).Value);
                    Assert.False(capture.GetPropertyState(DeviceProperty.WhiteBalance).IsAuto);
                }
                Assert.Equal(0.25, changes.Last(x => x.Item1 == DeviceProperty.Contrast).Item2.Value);
                Assert.False(changes.Last(x => x.Item1 == DeviceProperty.WhiteBalance).Item2.IsAuto);
            }
            finally
            {
                module.SetCameraProperty(DeviceProperty.Contrast, 0.5);
                module.SetCameraPropertyIsAuto(DeviceProperty.WhiteBalance, true);
                module.Shutdown();
            }
        }

        [Fact]
        public void TogglingAutoReportsTheDevicesDefaultValue()
        {
            var module = new CaptureModule(Observable.Return(true), Observable.Return(false), new MemoryLogger(), null, IntPtr.Zero);
            var changes = new List<Tuple<DeviceProperty, CameraPropertyState>>();
            try
            {
                module.GetCameraPropertyChanges().Subscribe(changes.Add);
                // Brightness runs -64..64 on the stand-in camera, default 0.
                module.SetCameraProperty(DeviceProperty.Brightness, 0.75);
                module.SetCameraPropertyIsAuto(DeviceProperty.Brightness, true);
                var state = changes.Last(x => x.Item1 == DeviceProperty.Brightness).Item2;
                Assert.True(state.IsAuto);
                Assert.Equal(0.5, state.Value);
            }
            finally
            {
                module.SetCameraPropertyIsAuto(DeviceProperty.Brightness, false);
                module.Shutdown();
            }
        }

        [Fact]
        public void UnsubscribingFromSampledOrFilteredFramesDetachesFromTheSource()
        {
            var source = new Subject<IDisposable>();
            source.SampleDisposable(TimeSpan.Zero).Subscribe(x => { }).Dispose();
            Assert.False(source.HasObservers);
            source.WhereDisposable(x => true).Subscribe(x => { }).Dispose();
            Assert.False(source.HasObservers);
        }
    }
}
