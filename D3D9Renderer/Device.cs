using System;
using Tao.DirectX;

namespace D3D9Renderer
{
	/// <summary>
	/// One Direct3D 9 device drawing off-screen for a window. Render targets and textures live in the
	/// default pool, so they subscribe to DeviceLost and DeviceReset: ResetIfNeeded raises DeviceLost
	/// before resetting a lost device and DeviceReset once it works again. Vertex buffers are managed
	/// and shaders are not pool resources, so both survive a reset.
	/// </summary>
	public unsafe class Device
	{
		IDirect3DDevice9* device;
		D3DPRESENT_PARAMETERS presentParameters;

		public event EventHandler DeviceReset;
		public event EventHandler DeviceLost;

		internal IDirect3DDevice9* DevicePtr
		{
			get
			{
				return this.device;
			}
		}

		public static bool IsSupported()
		{
			IDirect3D9* d3d = Direct3D.Direct3DCreate9( Direct3D.D3D_SDK_VERSION );
			if (d3d == null)
				return false;
			bool supported = d3d->CheckDeviceType( Direct3D.D3DADAPTER_DEFAULT, D3DDEVTYPE.HAL,
				D3DFORMAT.X8R8G8B8, D3DFORMAT.X8R8G8B8, 1 ) >= 0;
			d3d->Release();
			return supported;
		}

		public Device( IntPtr hWnd )
		{
			IDirect3D9* d3d = Direct3D.Direct3DCreate9( Direct3D.D3D_SDK_VERSION );
			if (d3d == null)
				throw new NotSupportedException( "Direct3D 9 is not available." );

			// Drawing goes to render targets of its own, so the back buffer is never presented and
			// stays at the window's size.
			presentParameters.Windowed = 1;
			presentParameters.SwapEffect = D3DSWAPEFFECT.DISCARD;
			presentParameters.BackBufferFormat = D3DFORMAT.UNKNOWN;
			presentParameters.hDeviceWindow = hWnd;

			IDirect3DDevice9* created;
			fixed (D3DPRESENT_PARAMETERS* pp = &presentParameters)
			{
				Check( d3d->CreateDevice( Direct3D.D3DADAPTER_DEFAULT, D3DDEVTYPE.HAL, hWnd,
					Direct3D.D3DCREATE_HARDWARE_VERTEXPROCESSING | Direct3D.D3DCREATE_FPU_PRESERVE, pp, &created ) );
			}
			d3d->Release();
			device = created;
			SetStates();
		}

		internal static void Check( int hr )
		{
			if (hr < 0)
				throw new InvalidOperationException( string.Format( "Direct3D call failed: 0x{0:X8}", hr ) );
		}

		void SetStates()
		{
			device->SetRenderState( D3DRENDERSTATETYPE.ZENABLE, 0 );
			device->SetRenderState( D3DRENDERSTATETYPE.LIGHTING, 0 );
			device->SetRenderState( D3DRENDERSTATETYPE.CULLMODE, (uint)D3DCULL.NONE );
			device->SetRenderState( D3DRENDERSTATETYPE.ALPHABLENDENABLE, 1 );
			device->SetRenderState( D3DRENDERSTATETYPE.SRCBLEND, (uint)D3DBLEND.SRCALPHA );
			device->SetRenderState( D3DRENDERSTATETYPE.DESTBLEND, (uint)D3DBLEND.INVSRCALPHA );
			for (uint stage = 0; stage < 2; stage++)
			{
				device->SetSamplerState( stage, D3DSAMPLERSTATETYPE.MINFILTER, (uint)D3DTEXTUREFILTERTYPE.LINEAR );
				device->SetSamplerState( stage, D3DSAMPLERSTATETYPE.MAGFILTER, (uint)D3DTEXTUREFILTERTYPE.LINEAR );
			}
		}

		public bool TestDeviceLost()
		{
			return device->TestCooperativeLevel() != Direct3D.D3D_OK;
		}

		/// <summary>
		/// True when the device can draw. A device lost for good (another application holds it) answers
		/// false until it can be reset.
		/// </summary>
		public bool ResetIfNeeded()
		{
			int hr = device->TestCooperativeLevel();
			if (hr == Direct3D.D3D_OK)
				return true;
			if (hr != Direct3D.D3DERR_DEVICENOTRESET)
				return false;

			if (DeviceLost != null)
				DeviceLost( this, EventArgs.Empty );
			fixed (D3DPRESENT_PARAMETERS* pp = &presentParameters)
			{
				if (device->Reset( pp ) < 0)
					return false;
			}
			SetStates();
			if (DeviceReset != null)
				DeviceReset( this, EventArgs.Empty );
			return true;
		}

		public void BindRenderTarget( RenderTarget renderTarget )
		{
			// Setting render target 0 also sets the viewport to the whole surface.
			Check( device->SetRenderTarget( 0, renderTarget.SurfacePtr ) );
			Check( device->SetDepthStencilSurface( renderTarget.DepthStencilSurfacePtr ) );
		}

		public void Begin()
		{
			Check( device->BeginScene() );
		}

		public void End()
		{
			Check( device->EndScene() );
		}

		static uint ToColor( float r, float g, float b, float a )
		{
			return ((uint)(a * 255f) << 24) | ((uint)(r * 255f) << 16) | ((uint)(g * 255f) << 8) | (uint)(b * 255f);
		}

		public void Clear( float r, float g, float b, float a )
		{
			Check( device->Clear( 0, null, Direct3D.D3DCLEAR_TARGET, ToColor( r, g, b, a ), 1f, 0 ) );
		}

		public void ClearStencilBuffer()
		{
			Check( device->Clear( 0, null, Direct3D.D3DCLEAR_STENCIL, 0, 1f, 0 ) );
		}

		/// <summary>Every pixel drawn flips the stencil, so covered an odd number of times means inside.</summary>
		public void EnableStencilInvert()
		{
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILENABLE, 1 );
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILFUNC, (uint)D3DCMPFUNC.ALWAYS );
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILPASS, (uint)D3DSTENCILOP.INVERT );
		}

		/// <summary>Draws only where the stencil is not 0, and leaves it as it is.</summary>
		public void EnableStencilTest()
		{
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILENABLE, 1 );
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILFUNC, (uint)D3DCMPFUNC.NOTEQUAL );
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILREF, 0 );
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILPASS, (uint)D3DSTENCILOP.KEEP );
		}

		public void DisableStencil()
		{
			device->SetRenderState( D3DRENDERSTATETYPE.STENCILENABLE, 0 );
		}

		public void SetColorWriteEnabled( bool enabled )
		{
			device->SetRenderState( D3DRENDERSTATETYPE.COLORWRITEENABLE, enabled ? 0xFu : 0u );
		}

		public void BindVertexBuffer( VertexBuffer vertexBuffer )
		{
			Check( device->SetStreamSource( 0, vertexBuffer.BufferPtr, 0, (uint)vertexBuffer.VertexSize ) );
			Check( device->SetFVF( vertexBuffer.Fvf ) );
		}

		public void BindVertexShader( VertexShader shader )
		{
			Check( device->SetVertexShader( shader.ShaderPtr ) );
		}

		public void BindPixelShader( PixelShader shader )
		{
			Check( device->SetPixelShader( shader.ShaderPtr ) );
		}

		// A constant the compiler dropped has no handle, and setting it does nothing.
		static void SetConstant( IDirect3DDevice9* device, ID3DXConstantTable* table, string name, float[] values )
		{
			fixed (float* v = values)
			{
				table->SetFloatArray( device, table->GetConstantByName( IntPtr.Zero, name ), v, (uint)values.Length );
			}
		}

		public void SetVertexShaderConstant( VertexShader shader, string name, float[] values )
		{
			SetConstant( device, shader.ConstantTablePtr, name, values );
		}

		public void SetPixelShaderConstant( PixelShader shader, string name, float[] values )
		{
			SetConstant( device, shader.ConstantTablePtr, name, values );
		}

		public void SetPixelShaderConstant( PixelShader shader, string name, float value )
		{
			ID3DXConstantTable* table = shader.ConstantTablePtr;
			table->SetFloat( device, table->GetConstantByName( IntPtr.Zero, name ), value );
		}

		public void SetTexture( int stage, Texture texture )
		{
			Check( device->SetTexture( (uint)stage, texture.TexturePtr ) );
		}

		public void DrawPrimitive( int startVertex, int primitiveCount )
		{
			Check( device->DrawPrimitive( D3DPRIMITIVETYPE.TRIANGLELIST, (uint)startVertex, (uint)primitiveCount ) );
		}
	}
}
