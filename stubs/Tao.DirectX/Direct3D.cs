/*
 * Stand-in for Tao.DirectX, the Direct3D 9 and D3DX bindings that D3D9Renderer is built on.
 * Direct3D 9 can't be had on this machine and is not rebuilt here: Direct3DCreate9 answers null,
 * as it does where no Direct3D 9 runtime is installed, so D3D9Renderer.Device.IsSupported() is
 * false and the program renders in software. The native interfaces are empty value types used
 * through pointers; their members exist for the calls 002 makes, and since no object can be
 * created they answer D3DERR_NOTAVAILABLE. Only the members 002 calls are declared; the values
 * of the enumerations and constants are those of the Direct3D 9 headers.
 */
using System;
using System.Runtime.InteropServices;

namespace Tao.DirectX
{
    public static unsafe class Direct3D
    {
        public const uint D3D_SDK_VERSION = 32;
        public const uint D3DADAPTER_DEFAULT = 0;

        public const int D3D_OK = 0;
        public const int D3DERR_DEVICENOTRESET = unchecked((int)0x88760869);
        public const int D3DERR_NOTAVAILABLE = unchecked((int)0x8876086A);

        public const uint D3DCREATE_FPU_PRESERVE = 0x02;
        public const uint D3DCREATE_HARDWARE_VERTEXPROCESSING = 0x40;

        public const uint D3DCLEAR_TARGET = 0x1;
        public const uint D3DCLEAR_STENCIL = 0x4;

        public const uint D3DUSAGE_RENDERTARGET = 0x1;
        public const uint D3DUSAGE_WRITEONLY = 0x8;

        public const uint D3DLOCK_READONLY = 0x10;

        /// <summary>No Direct3D 9 runtime here: no object to create devices from.</summary>
        public static IDirect3D9* Direct3DCreate9(uint sdkVersion)
        {
            return null;
        }
    }

    public static unsafe class D3DX
    {
        /// <summary>The shader compiler comes with the Direct3D runtime, so it is not available either.</summary>
        public static int D3DXCompileShader(string source, uint sourceLength, IntPtr defines, IntPtr include,
            string functionName, string profile, uint flags, ID3DXBuffer** shader, ID3DXBuffer** errorMessages,
            ID3DXConstantTable** constantTable)
        {
            *shader = null;
            *errorMessages = null;
            *constantTable = null;
            return Direct3D.D3DERR_NOTAVAILABLE;
        }
    }

    [Flags]
    public enum D3DFVF : uint
    {
        XYZ = 0x002,
        DIFFUSE = 0x040,
        TEX1 = 0x100
    }

    public enum D3DDEVTYPE { HAL = 1 }

    public enum D3DFORMAT { UNKNOWN = 0, A8R8G8B8 = 21, X8R8G8B8 = 22, D24S8 = 75 }

    public enum D3DPOOL { DEFAULT = 0, MANAGED = 1, SYSTEMMEM = 2 }

    public enum D3DMULTISAMPLE_TYPE { NONE = 0 }

    public enum D3DSWAPEFFECT { DISCARD = 1 }

    public enum D3DPRIMITIVETYPE { TRIANGLELIST = 4 }

    public enum D3DTEXTUREFILTERTYPE { NONE = 0, LINEAR = 2 }

    public enum D3DSAMPLERSTATETYPE { MAGFILTER = 5, MINFILTER = 6 }

    public enum D3DRENDERSTATETYPE
    {
        ZENABLE = 7,
        SRCBLEND = 19,
        DESTBLEND = 20,
        CULLMODE = 22,
        ALPHABLENDENABLE = 27,
        STENCILENABLE = 52,
        STENCILPASS = 55,
        STENCILFUNC = 56,
        STENCILREF = 57,
        LIGHTING = 137,
        COLORWRITEENABLE = 168
    }

    public enum D3DBLEND { SRCALPHA = 5, INVSRCALPHA = 6 }

    public enum D3DCULL { NONE = 1 }

    public enum D3DCMPFUNC { NOTEQUAL = 6, ALWAYS = 8 }

    public enum D3DSTENCILOP { KEEP = 1, INVERT = 6 }

    /// <summary>Only the fields 002 sets.</summary>
    public struct D3DPRESENT_PARAMETERS
    {
        public D3DFORMAT BackBufferFormat;
        public D3DSWAPEFFECT SwapEffect;
        public IntPtr hDeviceWindow;
        public int Windowed;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct D3DLOCKED_RECT
    {
        public int Pitch;
        public void* pBits;
    }

    public unsafe struct IDirect3D9
    {
        public int CheckDeviceType(uint adapter, D3DDEVTYPE deviceType, D3DFORMAT displayFormat,
            D3DFORMAT backBufferFormat, int windowed) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int CreateDevice(uint adapter, D3DDEVTYPE deviceType, IntPtr focusWindow, uint behaviorFlags,
            D3DPRESENT_PARAMETERS* presentationParameters, IDirect3DDevice9** device) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public uint Release() { return 0; }
    }

    public unsafe struct IDirect3DDevice9
    {
        public int TestCooperativeLevel() { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int Reset(D3DPRESENT_PARAMETERS* presentationParameters) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetRenderTarget(uint index, IDirect3DSurface9* renderTarget) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetDepthStencilSurface(IDirect3DSurface9* depthStencil) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int BeginScene() { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int EndScene() { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int Clear(uint count, void* rects, uint flags, uint color, float z, uint stencil) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetRenderState(D3DRENDERSTATETYPE state, uint value) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetSamplerState(uint sampler, D3DSAMPLERSTATETYPE type, uint value) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetStreamSource(uint stream, IDirect3DVertexBuffer9* data, uint offset, uint stride) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetFVF(uint fvf) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetVertexShader(IDirect3DVertexShader9* shader) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetPixelShader(IDirect3DPixelShader9* shader) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetTexture(uint stage, IDirect3DTexture9* texture) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int DrawPrimitive(D3DPRIMITIVETYPE type, uint startVertex, uint primitiveCount) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int CreateRenderTarget(uint width, uint height, D3DFORMAT format, D3DMULTISAMPLE_TYPE multiSample,
            uint multisampleQuality, int lockable, IDirect3DSurface9** surface, IntPtr sharedHandle) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int CreateDepthStencilSurface(uint width, uint height, D3DFORMAT format, D3DMULTISAMPLE_TYPE multiSample,
            uint multisampleQuality, int discard, IDirect3DSurface9** surface, IntPtr sharedHandle) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int CreateTexture(uint width, uint height, uint levels, uint usage, D3DFORMAT format, D3DPOOL pool,
            IDirect3DTexture9** texture, IntPtr sharedHandle) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int CreateVertexBuffer(uint length, uint usage, uint fvf, D3DPOOL pool,
            IDirect3DVertexBuffer9** vertexBuffer, IntPtr sharedHandle) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int CreateVertexShader(uint* function, IDirect3DVertexShader9** shader) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int CreatePixelShader(uint* function, IDirect3DPixelShader9** shader) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int GetRenderTargetData(IDirect3DSurface9* renderTarget, IDirect3DSurface9* destSurface) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int StretchRect(IDirect3DSurface9* sourceSurface, void* sourceRect, IDirect3DSurface9* destSurface,
            void* destRect, D3DTEXTUREFILTERTYPE filter) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int UpdateTexture(IDirect3DTexture9* sourceTexture, IDirect3DTexture9* destinationTexture) { return Direct3D.D3DERR_NOTAVAILABLE; }
    }

    public unsafe struct IDirect3DSurface9
    {
        public int LockRect(D3DLOCKED_RECT* lockedRect, void* rect, uint flags) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int UnlockRect() { return Direct3D.D3DERR_NOTAVAILABLE; }
        public uint Release() { return 0; }
    }

    public unsafe struct IDirect3DTexture9
    {
        public int GetSurfaceLevel(uint level, IDirect3DSurface9** surface) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int LockRect(uint level, D3DLOCKED_RECT* lockedRect, void* rect, uint flags) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int UnlockRect(uint level) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public uint Release() { return 0; }
    }

    public unsafe struct IDirect3DVertexBuffer9
    {
        public int Lock(uint offsetToLock, uint sizeToLock, void** data, uint flags) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int Unlock() { return Direct3D.D3DERR_NOTAVAILABLE; }
        public uint Release() { return 0; }
    }

    public struct IDirect3DVertexShader9
    {
        public uint Release() { return 0; }
    }

    public struct IDirect3DPixelShader9
    {
        public uint Release() { return 0; }
    }

    public unsafe struct ID3DXBuffer
    {
        public void* GetBufferPointer() { return null; }
        public uint Release() { return 0; }
    }

    public unsafe struct ID3DXConstantTable
    {
        public IntPtr GetConstantByName(IntPtr constant, string name) { return IntPtr.Zero; }
        public int SetFloat(IDirect3DDevice9* device, IntPtr constant, float value) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public int SetFloatArray(IDirect3DDevice9* device, IntPtr constant, float* values, uint count) { return Direct3D.D3DERR_NOTAVAILABLE; }
        public uint Release() { return 0; }
    }
}
