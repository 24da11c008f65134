using System;
using System.Runtime.InteropServices;
using VideoEncoding;
using static DirectShow.Api;

namespace VideoReader
{
	public abstract unsafe partial class MediaGraph
	{
		/// <summary>
		/// The message the graph posts to the hidden window when it has events (WM_APP + 1).
		/// </summary>
		const int WM_GRAPHNOTIFY = 0x8001;

		/// <summary>
		/// Creates the filter graph and a capture graph builder working on it, and has the graph's
		/// events posted to a hidden window.
		/// </summary>
		protected MediaGraph()
		{
			IGraphBuilder* graphBuilder;
			ICaptureGraphBuilder2* captureBuilder;
			IMediaControl* control;
			IMediaEventEx* events;

			Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_FilterGraph, null, CLSCTX_INPROC_SERVER, IID_IGraphBuilder, (void**)&graphBuilder));
			graph = graphBuilder;
			Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_CaptureGraphBuilder2, null, CLSCTX_INPROC_SERVER, IID_ICaptureGraphBuilder2, (void**)&captureBuilder));
			capture = captureBuilder;
			Marshal.ThrowExceptionForHR(capture->SetFiltergraph(graph));
			Marshal.ThrowExceptionForHR(graph->QueryInterface(IID_IMediaControl, (void**)&control));
			mediaControl = control;
			Marshal.ThrowExceptionForHR(graph->QueryInterface(IID_IMediaEventEx, (void**)&events));
			mediaEvent = events;

			try
			{
				window = new InvisibleWindow(WndProc);
				Marshal.ThrowExceptionForHR(mediaEvent->SetNotifyWindow(window.Handle, WM_GRAPHNOTIFY, IntPtr.Zero));
			}
			catch (Exception)
			{
				// Without a window system (no display) the graph runs without event notification.
				window = null;
			}
		}

		void WndProc(uint msg, uint wParam, int lParam)
		{
			if (msg != WM_GRAPHNOTIFY || isDisposed)
				return;

			int code;
			IntPtr param1, param2;
			while (mediaEvent->GetEvent(&code, &param1, &param2, 0) == S_OK)
			{
				mediaEvent->FreeEventParams(code, param1, param2);
				if (code == EC_COMPLETE)
					OnComplete();
				else if (code == EC_USERABORT || code == EC_ERRORABORT)
					OnAbort();
			}
		}

		/// <summary>
		/// Stops the graph and releases its interfaces and the window.
		/// </summary>
		void ReleaseUnmanagedResources()
		{
			if (isDisposed)
				return;
			isDisposed = true;

			if (mediaControl != null)
			{
				mediaControl->Stop();
				mediaControl->Release();
				mediaControl = null;
			}
			if (mediaEvent != null)
			{
				mediaEvent->SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);
				mediaEvent->Release();
				mediaEvent = null;
			}
			if (capture != null)
			{
				capture->Release();
				capture = null;
			}
			if (graph != null)
			{
				graph->Release();
				graph = null;
			}
			if (window != null)
			{
				window.DestroyHandle();
				window = null;
			}
		}
	}
}
