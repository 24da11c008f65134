using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using static DirectShow.Api;

namespace VideoReader
{
	/// <summary>
	/// Reads frames of a video file: the file's source, a sample grabber that keeps one 24-bit RGB
	/// frame and a null renderer. GetSample seeks, runs the graph until the grabber holds the frame
	/// and copies it into a new bitmap.
	/// </summary>
	public unsafe class VideoFileReader : MediaGraph
	{
		IBaseFilter* source;
		IBaseFilter* grabberFilter;
		ISampleGrabber* grabber;
		IBaseFilter* renderer;
		IMediaSeeking* seeking;
		int width;
		int height;
		bool bottomUp;
		TimeSpan duration;

		public VideoFileReader(string path)
		{
			IBaseFilter* filter;
			ISampleGrabber* sampleGrabber;
			IMediaSeeking* mediaSeeking;

			Marshal.ThrowExceptionForHR(graph->AddSourceFilter(path, path, &filter));
			source = filter;

			Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_SampleGrabber, null, CLSCTX_INPROC_SERVER, IID_IBaseFilter, (void**)&filter));
			grabberFilter = filter;
			Marshal.ThrowExceptionForHR(grabberFilter->QueryInterface(IID_ISampleGrabber, (void**)&sampleGrabber));
			grabber = sampleGrabber;
			_AMMediaType wanted = new _AMMediaType();
			wanted.majortype = MEDIATYPE_Video;
			wanted.subtype = MEDIASUBTYPE_RGB24;
			wanted.formattype = FORMAT_VideoInfo;
			Marshal.ThrowExceptionForHR(grabber->SetMediaType(&wanted));
			Marshal.ThrowExceptionForHR(graph->AddFilter(grabberFilter, "Sample Grabber"));

			Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_NullRenderer, null, CLSCTX_INPROC_SERVER, IID_IBaseFilter, (void**)&filter));
			renderer = filter;
			Marshal.ThrowExceptionForHR(graph->AddFilter(renderer, "Null Renderer"));

			Marshal.ThrowExceptionForHR(capture->RenderStream(Guid.Empty, MEDIATYPE_Video, source, grabberFilter, renderer));

			_AMMediaType connected = new _AMMediaType();
			Marshal.ThrowExceptionForHR(grabber->GetConnectedMediaType(&connected));
			tagVIDEOINFOHEADER* header = (tagVIDEOINFOHEADER*)connected.pbFormat;
			width = header->bmiHeader.biWidth;
			height = Math.Abs(header->bmiHeader.biHeight);
			bottomUp = header->bmiHeader.biHeight > 0;
			FreeMediaType(&connected);

			// One frame per run, kept for GetCurrentBuffer.
			grabber->SetBufferSamples(true);
			grabber->SetOneShot(true);

			Marshal.ThrowExceptionForHR(graph->QueryInterface(IID_IMediaSeeking, (void**)&mediaSeeking));
			seeking = mediaSeeking;
			long length;
			Marshal.ThrowExceptionForHR(seeking->GetDuration(&length));
			duration = TimeSpan.FromTicks(length);
		}

		public TimeSpan Duration
		{
			get { return duration; }
		}

		/// <summary>
		/// The frame showing at the time, in a new 24bpp bitmap.
		/// </summary>
		public Bitmap GetSample(double seconds)
		{
			long position = (long)Math.Round(seconds * TimeSpan.TicksPerSecond);
			int code;
			Marshal.ThrowExceptionForHR(seeking->SetPositions(&position, AM_SEEKING_AbsolutePositioning, null, AM_SEEKING_NoPositioning));
			Marshal.ThrowExceptionForHR(mediaControl->Run());
			mediaEvent->WaitForCompletion(INFINITE, &code);
			mediaControl->Stop();

			int size = 0;
			Marshal.ThrowExceptionForHR(grabber->GetCurrentBuffer(&size, null));
			byte[] frame = new byte[size];
			int stride = (width * 3 + 3) & ~3;

			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			try
			{
				fixed (byte* data = frame)
				{
					Marshal.ThrowExceptionForHR(grabber->GetCurrentBuffer(&size, data));
					for (int y = 0; y < height; y++)
					{
						// A bottom-up frame holds the picture's last row first.
						int row = bottomUp ? height - 1 - y : y;
						if ((row + 1) * stride > size)
							continue;
						Buffer.MemoryCopy(data + row * stride, (byte*)bits.Scan0 + y * bits.Stride, bits.Stride, width * 3);
					}
				}
			}
			finally
			{
				bitmap.UnlockBits(bits);
			}
			return bitmap;
		}

		/// <summary>
		/// Stops the graph (in the base), then releases the filters.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!disposing)
				return;

			if (seeking != null)
			{
				seeking->Release();
				seeking = null;
			}
			if (grabber != null)
			{
				grabber->Release();
				grabber = null;
			}
			if (grabberFilter != null)
			{
				grabberFilter->Release();
				grabberFilter = null;
			}
			if (renderer != null)
			{
				renderer->Release();
				renderer = null;
			}
			if (source != null)
			{
				source->Release();
				source = null;
			}
		}
	}
}
