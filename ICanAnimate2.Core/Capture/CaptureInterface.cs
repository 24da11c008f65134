using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MediaCapture;

namespace ICanAnimate2.Capture
{
	/// <summary>
	/// Describes capability and range of a camera property.
	/// </summary>
	public class CameraPropertyInfo
	{
		/// <summary>
		/// Gets the underlying property this represents.
		/// </summary>
		public CaptureDeviceProperty Property { get; private set; }
		/// <summary>
		/// Gets whether the property can be automatic.
		/// </summary>
		public bool CanBeAuto { get; private set; }

		public CameraPropertyInfo(CaptureDeviceProperty property, bool canBeAuto)
		{
			this.Property = property;
			this.CanBeAuto = canBeAuto;
		}
	}

	/// <summary>
	/// Gets or sets the state of a camera property, which consists of the value, and whether it is automatic.
	/// </summary>
	public class CameraPropertyState
	{
		/// <summary>
		/// Gets the value of the property, from 0 to 1.
		/// </summary>
		public double Value { get; private set; }
		/// <summary>
		/// Gets whether the property is automatic or not.
		/// </summary>
		public bool IsAuto { get; private set; }

		public CameraPropertyState(double value, bool isAuto)
		{
			Value = value;
			IsAuto = isAuto;
		}
	}


	/// <summary>
	/// Holds an item and you can call Dispose to release the item back into some kind of pool before disposing.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ItemContainer<T> : IDisposable
	{
		/// <summary>
		/// Call Dispose exactly once per item: the disposed flag makes later calls do nothing, so
		/// the item returns to the pool only once.
		/// </summary>
		public T Item { get; private set; }
		Action<T> free;
		bool disposed = false;

		internal ItemContainer(T item, Action<T> free)
		{
			Item = item;
			this.free = free;
		}

		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;
				free(Item);
			}
		}
	}

	public static class ImageExtensions
	{
		static class NativeMethods
		{
			[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
			public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
		}

		/// <summary>
		/// Like Throttle, but frames that are dropped are disposed instantly.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="stream"></param>
		/// <param name="interval"></param>
		/// <returns></returns>
		public static IObservable<T> SampleDisposable<T>(this IObservable<T> stream, TimeSpan interval) where T : IDisposable
		{
			// Items arriving less than the interval after the last forwarded one are disposed, so
			// camera buffers are not held when frames are dropped.
			DateTime? lastTimeStamp = null;

			return Observable.Create<T>((observer) =>
			{
				var subscription = stream.Subscribe((item) =>
				{
					DateTime t = DateTime.UtcNow;
					if (!lastTimeStamp.HasValue ||
						t - lastTimeStamp.Value >= interval)
					{
						observer.OnNext(item);
						lastTimeStamp = t;
					}
					else
					{
						// Immediately free this frame
						item.Dispose();
					}
				});
				// Unsubscribing releases the inner subscription, so the source stops feeding this
				// operator.
				return () => subscription.Dispose();
			});
		}

		/// <summary>
		/// Like Where, but disposes items that are filtered out.
		/// </summary>
		public static IObservable<T> WhereDisposable<T>(this IObservable<T> stream, Func<T, bool> predicate) where T : IDisposable
		{
			return Observable.Create<T>((observer) =>
			{
				var subscription = stream.Subscribe((item) => {
					if (predicate(item))
						observer.OnNext(item);
					else
						item.Dispose();
				});
				return () => subscription.Dispose();
			});
		}

		/// <summary>
		/// Stretches the source image to a certain aspect. That means, that the
		/// result is the source scaled up along one side to have a certain aspect,
		/// so a picture whose pixels are not square shows at its picture aspect.
		/// </summary>
		public static System.Drawing.Bitmap StretchToAspect(this System.Drawing.Bitmap source, double targetAspect)
		{
			System.Drawing.Size dimensions;
			// Restrictive by width, need to give some height
			if (((double)source.Width / source.Height) > targetAspect)
				dimensions = new System.Drawing.Size(source.Width, (int)(source.Width / targetAspect));
			// Restrictive by height, need to give some width
			else
				dimensions = new System.Drawing.Size((int)(source.Height * targetAspect), source.Height);

			var result = new System.Drawing.Bitmap(dimensions.Width, dimensions.Height, source.PixelFormat);

			using (var g = System.Drawing.Graphics.FromImage(result))
			{
				g.DrawImage(source, 0, 0, dimensions.Width, dimensions.Height);
			}

			return result;
		}
	}

	public class CaptureInterface
	{
		MediaCapture.VideoCapture videoCapture;
		Dictionary<DeviceProperty, PropertyRange> propertyRanges;

		Subject<VideoBuffer> samples = new Subject<VideoBuffer>();

		public IObservable<VideoBuffer> Samples { get { return samples; } }
		public IDictionary<DeviceProperty, PropertyRange> PropertyRanges { get { return propertyRanges; } }
		
		Dictionary<DeviceProperty, double> cachedPropertyValue = new Dictionary<DeviceProperty, double>();
		
		bool isDisposed = false;

		public CaptureInterface(CaptureStream stream, StreamFormat? format)
		{
			if (stream == null)
				throw new ArgumentException("Capture stream must not be null");

			// Only properties the device reports as supported are kept; other properties return
			// defaults or are ignored.
			videoCapture = new VideoCapture(stream, format);
			videoCapture.SampleCaptured += SampleCaptured;

			// Initialize to a set of property ranges
			propertyRanges = Enum.GetValues(typeof(DeviceProperty)).Cast<DeviceProperty>()
				.Where(x => videoCapture.GetPropertyRange(x).IsSupported)
				.ToDictionary(x => x, x => videoCapture.GetPropertyRange(x));
		}

		/// <summary>
		/// Shows the capture device's property page.
		/// </summary>
		/// <param name="owner"></param>
		public void ShowPropertyPage(IntPtr owner)
		{
			videoCapture.ShowPropertyPage(owner);
		}
		
		/// <summary>
		/// Gets the property value in a range from 0 to 1.
		/// Whether the property is automatic is also returned.
		/// </summary>
		public Tuple<double, bool> GetPropertyStateNormalized(DeviceProperty property)
		{
			// A value set through SetPropertyValueNormalized is returned exactly, since rounding
			// to device steps would shift it; only the auto flag is read from the device.
			if(cachedPropertyValue.ContainsKey(property))
			{
				// Return cached value, avoids rounding errors
				return new Tuple<double, bool>(cachedPropertyValue[property], videoCapture.GetPropertyState(property).IsAuto);
			}

			if (!propertyRanges.ContainsKey(property))
				return new Tuple<double, bool>(0, false);

			var range = propertyRanges[property];
			var capture = videoCapture.GetPropertyState(property);

			// Avoid division by zero
			if (range.Maximum - range.Minimum == 0)
				return new Tuple<double, bool>(0, false);

			return new Tuple<double, bool>(
				(double)(capture.Value - range.Minimum) / (range.Maximum - range.Minimum),
				capture.IsAuto);
		}

		/// <summary>
		/// Sets the property to be automatic or not.
		/// </summary>
		public void SetPropertyIsAuto(DeviceProperty property, bool isAuto)
		{
			if (!propertyRanges.ContainsKey(property))
				return;

			var range = propertyRanges[property];
			var capture = videoCapture.GetPropertyState(property);

			// Switching auto on or off also resets the value to the device default, so the cached
			// value no longer holds.
			videoCapture.SetPropertyState(property, new PropertyState(range.Default, isAuto));
			cachedPropertyValue.Remove(property);
		}

		/// <summary>
		/// Sets the property given a normalized range from 0 to 1.
		/// </summary>
		public void SetPropertyValueNormalized(DeviceProperty property, double value)
		{
			// Update cached value, do this first as property might not be supported
			cachedPropertyValue[property] = value;

			// Nothing yet... can't do anything
			if (!propertyRanges.ContainsKey(property))
				return;

			var range = propertyRanges[property];
			// First apply step
			int v = (((int)(value * (range.Maximum - range.Minimum))) / range.SteppingDelta) * range.SteppingDelta + range.Minimum;

			videoCapture.SetPropertyState(property, new PropertyState(v, false)); 
		}
		// Event handler for sample captured
		void SampleCaptured(MediaCapture.VideoBuffer buffer)
		{
			samples.OnNext(buffer);
		}
		
		public void Dispose()
		{
			if(!isDisposed)
			{
				isDisposed = true;
				videoCapture.SampleCaptured -= SampleCaptured;
				videoCapture.Dispose();
				videoCapture = null;
			}
		}
	}
}
