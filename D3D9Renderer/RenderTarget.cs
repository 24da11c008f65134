/*
 * Wraps a Direct3D 9 render surface, depth-stencil surface and staging texture tied to one device.
 * The constructor creates them unless the device is lost, then hooks the device's reset and lost
 * events so they are rebuilt and freed as the device recovers. Dispose unhooks those events before
 * releasing, while the finalizer only releases.
 */
using System;
using Tao.DirectX;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace D3D9Renderer
{
	public partial class RenderTarget : IDisposable
	{
		int width;
		int height;

		unsafe IDirect3DSurface9* surface;
		unsafe IDirect3DSurface9* depthStencilSurface;
		unsafe IDirect3DTexture9* stagingTexture;

		Device device;

		static int allocatedVidMem;

		internal unsafe IDirect3DSurface9* SurfacePtr
		{
			get
			{
				return this.surface;
			}
		}

		internal unsafe IDirect3DSurface9* DepthStencilSurfacePtr
		{
			get
			{
				return this.depthStencilSurface;
			}
		}

		public RenderTarget( Device device, int width, int height )
		{
			this.width = width;
			this.height = height;
			this.device = device;

			// When the device is lost, creation waits for the DeviceReset handler.
			if (!device.TestDeviceLost())
				CreateDeviceResources( this, null );

			device.DeviceReset += CreateDeviceResources;
			device.DeviceLost += ReleaseDeviceResources;
		}

		~RenderTarget()
		{
			Dispose( false );
		}

		private void ReleaseOnFinalize()
		{
			ReleaseDeviceResources( null, null );
		}

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Unhooking first keeps a later reset from recreating resources on a disposed
                // target.
                device.DeviceReset -= this.CreateDeviceResources;
                device.DeviceLost -= this.ReleaseDeviceResources;
                ReleaseDeviceResources(null, null);
                return;
            }
            // The finalizer path leaves event subscriptions alone and only frees unmanaged
            // resources.
            ReleaseOnFinalize();
        }

		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}
	}
}
