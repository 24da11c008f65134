using System;
using System.Runtime.InteropServices;
using Tao.DirectX;

namespace D3D9Renderer
{
	static class ShaderCompiler
	{
		/// <summary>
		/// Compiles HLSL source for profile and hands back the byte code and the constant table; a
		/// failed compile throws with the compiler's messages.
		/// </summary>
		internal static unsafe ID3DXBuffer* Compile( string source, string entry, string profile, out ID3DXConstantTable* constantTable )
		{
			ID3DXBuffer* code;
			ID3DXBuffer* errors;
			ID3DXConstantTable* table;
			int hr = D3DX.D3DXCompileShader( source, (uint)source.Length, IntPtr.Zero, IntPtr.Zero, entry, profile, 0,
				&code, &errors, &table );
			string messages = errors == null ? "" : Marshal.PtrToStringAnsi( (IntPtr)errors->GetBufferPointer() );
			if (errors != null)
				errors->Release();
			if (hr < 0)
				throw new InvalidOperationException( string.Format( "Shader {0} ({1}) did not compile: 0x{2:X8} {3}", entry, profile, hr, messages ) );
			constantTable = table;
			return code;
		}
	}

	public partial class VertexShader
	{
		public unsafe VertexShader( Device device, string source, string entry )
		{
			ID3DXConstantTable* table;
			ID3DXBuffer* code = ShaderCompiler.Compile( source, entry, "vs_2_0", out table );
			constantTable = table;
			IDirect3DVertexShader9* created;
			int hr = device.DevicePtr->CreateVertexShader( (uint*)code->GetBufferPointer(), &created );
			code->Release();
			Device.Check( hr );
			shader = created;
		}

		unsafe void ReleaseDeviceResources()
		{
			if (shader != null)
			{
				shader->Release();
				shader = null;
			}
			if (constantTable != null)
			{
				constantTable->Release();
				constantTable = null;
			}
		}
	}

	public partial class PixelShader
	{
		public unsafe PixelShader( Device device, string source, string entry )
		{
			ID3DXConstantTable* table;
			ID3DXBuffer* code = ShaderCompiler.Compile( source, entry, "ps_2_0", out table );
			constantTable = table;
			IDirect3DPixelShader9* created;
			int hr = device.DevicePtr->CreatePixelShader( (uint*)code->GetBufferPointer(), &created );
			code->Release();
			Device.Check( hr );
			shader = created;
		}

		unsafe void ReleaseDeviceResources()
		{
			if (shader != null)
			{
				shader->Release();
				shader = null;
			}
			if (constantTable != null)
			{
				constantTable->Release();
				constantTable = null;
			}
		}
	}
}
