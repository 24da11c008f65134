using System;
using Tao.DirectX;

namespace D3D9Renderer
{
	public partial class RenderTarget
	{
		// Video memory per pixel: the 32-bit colour surface and the 32-bit depth-stencil surface.
		const int BytesPerPixel = 8;

		unsafe void CreateDeviceResources( object sender, EventArgs e )
		{
			IDirect3DDevice9* d3dDevice = device.DevicePtr;
			IDirect3DSurface9* created;
			Device.Check( d3dDevice->CreateRenderTarget( (uint)width, (uint)height, D3DFORMAT.A8R8G8B8,
				D3DMULTISAMPLE_TYPE.NONE, 0, 0, &created, IntPtr.Zero ) );
			surface = created;
			// The stencil buffer is what DrawPolygon fills polygons with.
			Device.Check( d3dDevice->CreateDepthStencilSurface( (uint)width, (uint)height, D3DFORMAT.D24S8,
				D3DMULTISAMPLE_TYPE.NONE, 0, 1, &created, IntPtr.Zero ) );
			depthStencilSurface = created;
			// Copy(IntPtr) reads the pixels back through this system-memory texture.
			IDirect3DTexture9* staging;
			Device.Check( d3dDevice->CreateTexture( (uint)width, (uint)height, 1, 0, D3DFORMAT.A8R8G8B8,
				D3DPOOL.SYSTEMMEM, &staging, IntPtr.Zero ) );
			stagingTexture = staging;
			allocatedVidMem += width * height * BytesPerPixel;
		}

		unsafe void ReleaseDeviceResources( object sender, EventArgs e )
		{
			if (surface == null)
				return;
			surface->Release();
			surface = null;
			depthStencilSurface->Release();
			depthStencilSurface = null;
			stagingTexture->Release();
			stagingTexture = null;
			allocatedVidMem -= width * height * BytesPerPixel;
		}

		/// <summary>
		/// Copies the pixels into buffer as rows of width * 4 bytes, B, G, R, A, the layout of a 32bpp
		/// GDI+ bitmap.
		/// </summary>
		public unsafe void Copy( IntPtr buffer )
		{
			IDirect3DSurface9* staging;
			Device.Check( stagingTexture->GetSurfaceLevel( 0, &staging ) );
			try
			{
				Device.Check( device.DevicePtr->GetRenderTargetData( surface, staging ) );
				D3DLOCKED_RECT locked;
				Device.Check( staging->LockRect( &locked, null, Direct3D.D3DLOCK_READONLY ) );
				int rowBytes = width * 4;
				for (int row = 0; row < height; row++)
				{
					Buffer.MemoryCopy( (byte*)locked.pBits + row * locked.Pitch, (byte*)buffer + row * rowBytes, rowBytes, rowBytes );
				}
				staging->UnlockRect();
			}
			finally
			{
				staging->Release();
			}
		}

		/// <summary>Copies the pixels into texture, which has the same size, on the card.</summary>
		public unsafe void Copy( Texture texture )
		{
			IDirect3DSurface9* destination;
			Device.Check( texture.TexturePtr->GetSurfaceLevel( 0, &destination ) );
			try
			{
				Device.Check( device.DevicePtr->StretchRect( surface, null, destination, null, D3DTEXTUREFILTERTYPE.NONE ) );
			}
			finally
			{
				destination->Release();
			}
		}
	}
}
