/*
 * Wraps device enumeration and a single CaptureInterface, and publishes device lists, formats,
 * camera properties and status through Rx subjects. The constructor selects the first device,
 * which builds the feed through RefreshCapture. Later device, format and enable changes go back
 * through RefreshCapture. That method always tears down the current feed before it builds a new
 * one. Each getter combines its subject with a cached latest value through Prime, or returns the
 * bare subject when nothing is cached. Captured samples go to the onSampleCaptured callback unless
 * the suspend flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using ICanAnimate2.ReactiveModel;
using MediaCapture;

namespace ICanAnimate2.Capture {
  public class CaptureModule
  {
    private CaptureInterface CaptureInterface = null;

    private Subject<int> numVideoDevices = new Subject<int>();
    private Subject<IEnumerable<CaptureStream>> devices = new Subject<IEnumerable<CaptureStream>>();
    private Subject<IEnumerable<Tuple<DeviceProperty, bool>>> supportedCameraProperties = new Subject<IEnumerable<Tuple<DeviceProperty, bool>>>();
    private Subject<Tuple<DeviceProperty, CameraPropertyState>> cameraPropertyChanges = new Subject<Tuple<DeviceProperty, CameraPropertyState>>();
    private Subject<IEnumerable<StreamFormat>> formats = new Subject<IEnumerable<StreamFormat>>();
    private Subject<CameraStatus> cameraStatus = new Subject<CameraStatus>();
    private Subject<CaptureStream> selectedDeviceStream = new Subject<CaptureStream>();
    private Subject<StreamFormat?> formatStream = new Subject<StreamFormat?>();

    private IDisposable captureInterfaceSubscription = null;
    private DeviceEnumerator DeviceEnumerator;
    private IEnumerable<StreamFormat> latestFormats = null;
    private CameraStatus latestCameraStatus = CameraStatus.Off;
    private CaptureStream selectedCaptureStream = null;
    private StreamFormat? selectedStreamFormat = null;
    private bool suspend = false;
    private bool enableFeed = true;

    private ICanAnimate2.Logging.ILogger logger;
    private readonly IntPtr mainWindowHandle;
    private Action<VideoBuffer> onSampleCaptured = null;
    private bool ignoreFormatChanges = false;

    public IObservable<IEnumerable<Tuple<DeviceProperty, bool>>> SupportedCameraProperties { get { return supportedCameraProperties; } }
    public IObservable<Tuple<DeviceProperty, CameraPropertyState>> CameraPropertyChanges { get { return cameraPropertyChanges; } }

    public CaptureModule(IObservable<bool> enableCameraFeed,
                         IObservable<bool> suspendCameraFeed,
                         ICanAnimate2.Logging.ILogger logger,
                         Action<VideoBuffer> onSampleCaptured,
                         IntPtr mainWindowHandle) {
      this.onSampleCaptured = onSampleCaptured;
      this.logger = logger;
      this.mainWindowHandle = mainWindowHandle;

      // Suspension only gates sample delivery in CreateCaptureFeed. The device keeps running.
      suspendCameraFeed.Subscribe(x => suspend = x);

      this.CaptureInterface = null;

      this.logger.LogInfo("=== Constructing device enumerator ===");
      // The wrapper adapts the application logger to the logger type the DeviceEnumerator
      // constructor takes.
      this.DeviceEnumerator = new DeviceEnumerator(new CaptureLoggerWrapper(this.logger));
      this.DeviceEnumerator.VideoDevices.CollectionChanged += VideoDevices_CollectionChanged;
      SetCameraStatus(CameraStatus.Off);

      // Every value from this stream rebuilds or destroys the feed.
      enableCameraFeed.Subscribe(x => { enableFeed = x; RefreshCapture(); });

      this.logger.LogInfo("=== Capture module constructed. Video device count is " + DeviceEnumerator.VideoDevices.Count + " ===");

      // With enableFeed still true by default, this selection starts capture on the first device.
      if (DeviceEnumerator.VideoDevices.Count > 0) {
          SetSelectedCaptureStream(DeviceEnumerator.VideoDevices[0]);
      }
    }

    /// <summary>
    /// Forwards each call unchanged to the application logger.
    /// </summary>
    private class CaptureLoggerWrapper : ILogger {
      ICanAnimate2.Logging.ILogger internalLogger;

      public CaptureLoggerWrapper(Logging.ILogger internalLogger) {
        this.internalLogger = internalLogger;
      }

      public void LogInfo(string message) {
        this.internalLogger.LogInfo(message);
      }
      public void LogError(string message) {
        this.internalLogger.LogError(message);
      }
      public void LogException(Exception exception) {
        this.internalLogger.LogException(exception);
      }
    }

    /// <summary>
    /// Clearing enableFeed makes RefreshCapture take the DestroyCaptureFeed branch. Any exception
    /// from teardown is swallowed.
    /// </summary>
    public void Shutdown() {
      try {
        enableFeed = false;
        RefreshCapture();
      } catch {}
    }

    /// <summary>
    /// Does nothing when no feed is live.
    /// </summary>
    public void ShowPropertyPage() {
      if (this.CaptureInterface != null) {
        this.CaptureInterface.ShowPropertyPage(mainWindowHandle);
      }
    }

    /// <summary>
    /// Publishes the new count and list first, then repairs the selection. A device that is the
    /// only one after an Add gets selected. If the selected device is gone, the first remaining
    /// device is chosen, or none. For example, unplugging the selected camera with two left selects
    /// index 0. A null selection is never contained, so when the list is empty each change calls
    /// SetSelectedCaptureStream(null) again.
    /// </summary>
    private void VideoDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      logger.LogInfo("> Entered VideoDevices_CollectionChanged");
      logger.LogInfo("Video device count is " + DeviceEnumerator.VideoDevices.Count);

      numVideoDevices.OnNext(DeviceEnumerator.VideoDevices.Count);
      devices.OnNext(DeviceEnumerator.VideoDevices);

      if (e.Action == NotifyCollectionChangedAction.Add && DeviceEnumerator.VideoDevices.Count == 1) {
        SetSelectedCaptureStream(DeviceEnumerator.VideoDevices[0]);
      }
      if (!DeviceEnumerator.VideoDevices.Contains(selectedCaptureStream)) {
        if (DeviceEnumerator.VideoDevices.Count > 0) {
          SetSelectedCaptureStream(DeviceEnumerator.VideoDevices[0]);
        }
        else {
          SetSelectedCaptureStream(null);
        }
      }

      logger.LogInfo("> Exiting VideoDevices_CollectionChanged");
    }

    public CaptureStream GetCurrentSelectedCaptureStream() {
      return selectedCaptureStream;
    }

    #region Capture Settings

    private void SetCameraStatus(CameraStatus status) {
      latestCameraStatus = status;
      cameraStatus.OnNext(status);
    }

    public IObservable<CameraStatus> GetCameraStatus() {
      return cameraStatus.Prime(latestCameraStatus);
    }

    public IObservable<int> GetNumVideoDevices() {
      // DistinctUntilChanged drops a repeated count, such as one from a change that leaves the
      // count the same.
      return numVideoDevices.DistinctUntilChanged().Prime(DeviceEnumerator.VideoDevices.Count);
    }

    public IObservable<IEnumerable<CaptureStream>> GetDevices() {
      return devices.Prime(DeviceEnumerator.VideoDevices);
    }

    public IEnumerable<CaptureStream> GetCurrentDevices() {
      return DeviceEnumerator.VideoDevices;
    }

    /// <summary>
    /// After writing, the state is read back from the device and published, so subscribers see what
    /// the device reports, not the requested value.
    /// </summary>
    public void SetCameraProperty(DeviceProperty property, double value) {
      if (this.CaptureInterface != null) {
        CaptureInterface.SetPropertyValueNormalized(property, value);
        RefreshCameraProperty(property);
      }
    }

    public void SetCameraPropertyIsAuto(DeviceProperty property, bool isAuto) {
      if (this.CaptureInterface != null) {
        CaptureInterface.SetPropertyIsAuto(property, isAuto);
        RefreshCameraProperty(property);
      }
    }

    /// <summary>
    /// With a live interface, subscribers first get the current state of every property in
    /// PropertyRanges, then later changes. The states are read when the sequence is enumerated.
    /// Without an interface, they get future changes only.
    /// </summary>
    public IObservable<Tuple<DeviceProperty, CameraPropertyState>> GetCameraPropertyChanges() {
      return (CaptureInterface == null) ? cameraPropertyChanges :
        CaptureInterface.PropertyRanges.Keys
          .Select(x => new Tuple<DeviceProperty, CameraPropertyState>(x, ToPropertyState(CaptureInterface.GetPropertyStateNormalized(x))))
          .ToObservable()
          .Merge(cameraPropertyChanges);
    }

    private static CameraPropertyState ToPropertyState(Tuple<double, bool> state) {
      return new CameraPropertyState(state.Item1, state.Item2);
    }

    /// <summary>
    /// Each pair is a property and whether it can be set to auto.
    /// </summary>
    public IObservable<IEnumerable<Tuple<DeviceProperty, bool>>> GetSupportedCameraProperties() {
      return (CaptureInterface == null) ? supportedCameraProperties :
        supportedCameraProperties.Prime(CaptureInterface.PropertyRanges.Select(x => new Tuple<DeviceProperty, bool>(x.Key, x.Value.CanBeAuto)));
    }

    public IObservable<IEnumerable<StreamFormat>> GetFormats() {
      return (latestFormats == null) ? formats :
        formats.Prime(latestFormats);
    }

    public IObservable<CaptureStream> GetCurrentDevice() {
      return (selectedCaptureStream == null) ? selectedDeviceStream :
        selectedDeviceStream.Prime(selectedCaptureStream);
    }

    public IObservable<StreamFormat?> GetCurrentFormat() {
      return (!selectedStreamFormat.HasValue) ? formatStream :
        formatStream.Prime(selectedStreamFormat);
    }
    #endregion

    #region Setters

    /// <summary>
    /// Republishes the device's current double and bool pair for one property as a
    /// CameraPropertyState.
    /// </summary>
    private void RefreshCameraProperty(DeviceProperty property) {
      if (this.CaptureInterface != null) {
        var state = this.CaptureInterface.GetPropertyStateNormalized(property);
        cameraPropertyChanges.OnNext(new Tuple<DeviceProperty, CameraPropertyState>(property, new CameraPropertyState(state.Item1, state.Item2)));
      }
    }

    /// <summary>
    /// The order matters. Formats and the default format are computed first, so RefreshCapture
    /// builds the feed with them. Notifications then go out with ignoreFormatChanges set. Any
    /// SetSelectedStreamFormat call a subscriber makes in response is therefore ignored and does
    /// not rebuild the feed a second time.
    /// </summary>
    public void SetSelectedCaptureStream(CaptureStream stream) {
      this.logger.LogInfo("Changing video capture stream to " + (stream != null ? stream.FriendlyName : "(none)"));

      selectedCaptureStream = stream;
      if (stream != null) {
        latestFormats = FormatFunctions.SortedFormatsForStream(stream);
        selectedStreamFormat = FormatFunctions.DefaultFormat(latestFormats);
      }
      else {
        latestFormats = Enumerable.Empty<StreamFormat>();
        selectedStreamFormat = null;
      }

      RefreshCapture();

      ignoreFormatChanges = true;

      selectedDeviceStream.OnNext(selectedCaptureStream);
      formats.OnNext(latestFormats);
      formatStream.OnNext(selectedStreamFormat);

      ignoreFormatChanges = false;
    }

    /// <summary>
    /// Only compression, width and height are compared. A format that differs only in other fields
    /// counts as equal and triggers no rebuild.
    /// </summary>
    private static bool IsEqual(StreamFormat a, StreamFormat b) {
      return a.Compression == b.Compression 
        && a.Width == b.Width 
        && a.Height == b.Height;
    }

    /// <summary>
    /// A change is either a difference in nullness or two values that differ by IsEqual. For
    /// example, going from 640x480 to 1280x720 rebuilds the feed and publishes, while null to null
    /// does nothing. The HasValue test short-circuits before .Value is read on a null current
    /// format.
    /// </summary>
    public void SetSelectedStreamFormat(StreamFormat? format) {
      if (!ignoreFormatChanges) {
        if (this.selectedStreamFormat.HasValue != format.HasValue ||
            (format.HasValue && !IsEqual(this.selectedStreamFormat.Value, format.Value))) {
          this.selectedStreamFormat = format;
          RefreshCapture();
          formatStream.OnNext(format);
        }
      }
    }

    /// <summary>
    /// There is no check for an unchanged device or format, so every call restarts capture.
    /// </summary>
    public void RefreshCapture() {
      if (enableFeed && selectedCaptureStream != null) {
        CreateCaptureFeed(selectedCaptureStream, selectedStreamFormat);
      }
      else {
        DestroyCaptureFeed();
      }
    }

    #endregion

    /// <summary>
    /// Failures while constructing or subscribing are logged and set the status to Error. When the
    /// constructor throws, CaptureInterface stays null from the teardown, so the property setters
    /// become no-ops.
    /// </summary>
    private void CreateCaptureFeed(CaptureStream stream, StreamFormat? format) {
      DestroyCaptureFeed();

      try {
        this.CaptureInterface = new CaptureInterface(stream, format);

        captureInterfaceSubscription = CaptureInterface.Samples.Subscribe(x => {
          if (!suspend) {
            if (onSampleCaptured != null) {
              onSampleCaptured(x);
            }
          }
        });

        // Announces the new device's properties before the status turns On.
        supportedCameraProperties.OnNext(CaptureInterface.PropertyRanges.Select(x => new Tuple<DeviceProperty, bool>(x.Key, x.Value.CanBeAuto)));
        SetCameraStatus(CameraStatus.On);
      }
      catch (Exception e) {
        logger.LogException(e);
        SetCameraStatus(CameraStatus.Error);
      }
    }

    /// <summary>
    /// The sample subscription is disposed before the interface. Off is published only when an
    /// interface existed, so an Error status remains after a failed build.
    /// </summary>
    private void DestroyCaptureFeed() {
      if (captureInterfaceSubscription != null) {
        captureInterfaceSubscription.Dispose();
        captureInterfaceSubscription = null;
      }

      if (this.CaptureInterface != null) {
        this.CaptureInterface.Dispose();
        this.CaptureInterface = null;

        SetCameraStatus(CameraStatus.Off);
      }
    }
  }

  /// <summary>
  /// Off means no feed, Error means building the feed threw, and On means capture is running.
  /// </summary>
  public enum CameraStatus {
    Off,
    Error,
    On
  }

  /// <summary>
  /// Values are explicit and not consecutive, so reordering members does not change them.
  /// </summary>
  public enum CaptureDeviceProperty {
    Brightness = 0,
    Contrast = 1,
    Saturation = 3,
    Gamma = 5,
    WhiteBalance = 7
  }

  public static class FormatFunctions {
    /// <summary>
    /// Prefers uncompressed formats (Compression 0). Failing that, it keeps every format that
    /// shares the first format's compression. The sort key packs the width into the high 32 bits
    /// and the height into the low 32 bits. Width therefore dominates: 640x360 &lt; 640x480 &lt;
    /// 1280x720.
    /// </summary>
    public static IEnumerable<StreamFormat> SortedFormatsForStream(CaptureStream stream) {
      if (stream == null || stream.SupportedFormats.Length == 0) {
        return Enumerable.Empty<StreamFormat>();
      }

      // Lazy filter; Count() enumerates it.
      IEnumerable<StreamFormat> list = stream.SupportedFormats.Where(x => x.Compression == 0);
      if (list.Count() == 0) {
        // If no uncompressed, take the compressed format of the top supported format
        var topCompression = stream.SupportedFormats[0].Compression;
        list = stream.SupportedFormats.Where(x => x.Compression == topCompression);
      }
      // Select distinct formats and sort by resolution, lowest first
      return list
        .Distinct()
        .OrderBy(x => ((UInt64)(UInt32)x.Width << 32) | (UInt32)x.Height);
    }

    /// <summary>
    /// Picks the narrowest format that is at least 640x480, otherwise the first format. For
    /// example, [320x240, 640x360, 640x480, 1280x720] gives 640x480, and [160x120, 320x240] gives
    /// 160x120. An empty input returns null.
    /// </summary>
    public static StreamFormat? DefaultFormat(IEnumerable<StreamFormat> formats) {
      if (!formats.Any()) {
        return null;
      }

      StreamFormat result = formats.First();
      var filtered = formats.Where(x => x.Width >= 640 && x.Height >= 480);
      if (filtered.Count() > 0) {
        // Just need to filter by width, since we have sorted above
        int minWidth = filtered.Select(x => x.Width).Min();
        result = filtered.First(x => x.Width == minWidth);
      }
      return result;
    }
  }
}
