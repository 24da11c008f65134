/*
 * VertexShader and PixelShader each hold an unmanaged shader pointer and its D3DX constant table,
 * exposed internally to the renderer. Both free them through ReleaseDeviceResources, whether
 * disposed explicitly or finalized.
 */
using System;
using Tao.DirectX;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace D3D9Renderer
{
	public partial class VertexShader : IDisposable
	{
		unsafe IDirect3DVertexShader9* shader;
		unsafe ID3DXConstantTable* constantTable;

		internal unsafe IDirect3DVertexShader9* ShaderPtr
		{
			get
			{
				return this.shader;
			}
		}

		internal unsafe ID3DXConstantTable* ConstantTablePtr
		{
			get
			{
				return this.constantTable;
			}
		}

		~VertexShader()
		{
			Dispose( false );
		}

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release identically, so disposal and finalization free the same
            // resources.
            if (disposing)
            {
                ReleaseDeviceResources();
                return;
            }
            ReleaseDeviceResources();
        }

		public void Dispose()
		{
			this.Dispose( true );
			// Suppressing finalization after release keeps the finalizer from releasing a second
			// time.
			GC.SuppressFinalize( this );
		}
	}

	public partial class PixelShader : IDisposable
	{
		unsafe IDirect3DPixelShader9* shader;
		unsafe ID3DXConstantTable* constantTable;

		internal unsafe IDirect3DPixelShader9* ShaderPtr
		{
			get
			{
				return this.shader;
			}
		}

		internal unsafe ID3DXConstantTable* ConstantTablePtr
		{
			get
			{
				return this.constantTable;
			}
		}

		~PixelShader()
		{
			Dispose( false );
		}

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release identically, so disposal and finalization free the same
            // resources.
            if (disposing)
            {
                ReleaseDeviceResources();
                return;
            }
            ReleaseDeviceResources();
        }

		public void Dispose()
		{
			this.Dispose( true );
			// Suppressing finalization after release keeps the finalizer from releasing a second
			// time.
			GC.SuppressFinalize( this );
		}
	}
}
