/*
 * Keeps unmanaged graph, capture, event and control interface pointers with overridable completion
 * and abort hooks, and disposes through the standard Dispose(bool) pattern.
 */
using System;
using VideoEncoding;

namespace VideoReader
{
	public abstract partial class MediaGraph : IDisposable
	{
		protected virtual void OnComplete()
		{
		}

		protected virtual void OnAbort()
		{
		}

		InvisibleWindow window;

		bool isDisposed;

		protected unsafe IGraphBuilder* graph;

		protected unsafe ICaptureGraphBuilder2* capture;

		protected unsafe IMediaEventEx* mediaEvent;

		protected unsafe IMediaControl* mediaControl;

		protected virtual void Dispose(bool disposing)
		{
			// Cleanup runs only when disposing is true, so a call with false does nothing.
			if (disposing)
			{
				ReleaseUnmanagedResources();
			}
		}
		
		/// <summary>
		/// Destroys this instance of MediaGraph.
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);

			// Cleanup has already run, so finalization is skipped.
			GC.SuppressFinalize(this);
		}
	}
}
