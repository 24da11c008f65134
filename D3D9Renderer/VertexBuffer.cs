using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Tao.DirectX;

namespace D3D9Renderer
{
	/// <summary>One vertex of the layout VertexBuffer.Fvf describes: position, diffuse colour, texture coordinate.</summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Vertex
	{
		public float X;
		public float Y;
		public float Z;
		public uint Diffuse;
		public float Tx;
		public float Ty;
	}

	public class VertexBuffer : IDisposable
	{
		unsafe IDirect3DVertexBuffer9* vertexBuffer;
		int vertexCount;

		/// <summary>
		/// Bytes per vertex for Fvf: position 12, diffuse colour 4 and one 2D texture coordinate 8,
		/// total 24. Keep both in step.
		/// </summary>
		internal int VertexSize
		{
			get
			{
				return 24;
			}
		}

		internal uint Fvf
		{
			get
			{
                return ((uint)((D3DFVF.XYZ | D3DFVF.DIFFUSE) | D3DFVF.TEX1));
			}
		}

		internal unsafe IDirect3DVertexBuffer9* BufferPtr
		{
			get
			{
				return this.vertexBuffer;
			}
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>The buffer is in the managed pool, so it outlives a device reset.</summary>
		public unsafe VertexBuffer( Device device, int vertexCount )
		{
			this.vertexCount = vertexCount;
			IDirect3DVertexBuffer9* created;
			Device.Check( device.DevicePtr->CreateVertexBuffer( (uint)(vertexCount * VertexSize), Direct3D.D3DUSAGE_WRITEONLY,
				Fvf, D3DPOOL.MANAGED, &created, IntPtr.Zero ) );
			vertexBuffer = created;
		}

		~VertexBuffer()
		{
			Dispose( false );
		}

		/// <summary>The unit square from (0,0) to (1,1) as two triangles, with texture coordinates equal to the position.</summary>
		public static VertexBuffer CreateQuad( Device device )
		{
			var quad = new VertexBuffer( device, 6 );
			var corners = new[] { 0f, 0f, 1f, 0f, 1f, 1f, 0f, 0f, 1f, 1f, 0f, 1f };
			var vertices = new Vertex[6];
			for (int i = 0; i < 6; i++)
			{
				vertices[i] = new Vertex { X = corners[2 * i], Y = corners[2 * i + 1], Z = 1f, Diffuse = 0xFFFFFFFF,
					Tx = corners[2 * i], Ty = corners[2 * i + 1] };
			}
			quad.SetVertices( 0, vertices );
			return quad;
		}

		public unsafe void SetVertices( int start, Vertex[] vertices )
		{
			if (start + vertices.Length > vertexCount)
				throw new ArgumentOutOfRangeException( "vertices" );
			void* data;
			Device.Check( vertexBuffer->Lock( (uint)(start * VertexSize), (uint)(vertices.Length * VertexSize), &data, 0 ) );
			fixed (Vertex* source = vertices)
			{
				Buffer.MemoryCopy( source, data, vertices.Length * VertexSize, vertices.Length * VertexSize );
			}
			vertexBuffer->Unlock();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if (vertexBuffer != null)
			{
				vertexBuffer->Release();
				vertexBuffer = null;
			}
		}
	}
}
