using System;
using Tao.DirectX;

namespace D3D9Renderer
{
    public partial class Texture
    {
        /// <summary>
        /// The texture drawn from is a render-target texture in the default pool, so RenderTarget.Copy
        /// can copy into it on the card; pixels from the CPU go through the system-memory staging
        /// texture.
        /// </summary>
        unsafe void CreateDeviceResources(object sender, EventArgs e)
        {
            IDirect3DTexture9* created;
            Device.Check(device.DevicePtr->CreateTexture((uint)width, (uint)height, 1, Direct3D.D3DUSAGE_RENDERTARGET,
                D3DFORMAT.A8R8G8B8, D3DPOOL.DEFAULT, &created, IntPtr.Zero));
            texture = created;
            Device.Check(device.DevicePtr->CreateTexture((uint)width, (uint)height, 1, 0,
                D3DFORMAT.A8R8G8B8, D3DPOOL.SYSTEMMEM, &created, IntPtr.Zero));
            stagingTexture = created;
        }

        unsafe void ReleaseDeviceResources(object sender, EventArgs e)
        {
            if (texture == null)
                return;
            texture->Release();
            texture = null;
            stagingTexture->Release();
            stagingTexture = null;
        }

        /// <summary>Rows of 3 bytes per pixel, B, G, R, as in a 24bpp GDI+ bitmap; alpha becomes 255.</summary>
        public unsafe void SetPixelsRgb(IntPtr buffer, int stride)
        {
            SetPixels(buffer, stride, 3);
        }

        /// <summary>Rows of 4 bytes per pixel, B, G, R, A, as in a 32bpp GDI+ bitmap.</summary>
        public unsafe void SetPixelsArgb(IntPtr buffer, int stride)
        {
            SetPixels(buffer, stride, 4);
        }

        unsafe void SetPixels(IntPtr buffer, int stride, int bytesPerPixel)
        {
            D3DLOCKED_RECT locked;
            Device.Check(stagingTexture->LockRect(0, &locked, null, 0));
            for (int row = 0; row < height; row++)
            {
                byte* source = (byte*)buffer + row * stride;
                byte* destination = (byte*)locked.pBits + row * locked.Pitch;
                if (bytesPerPixel == 4)
                {
                    Buffer.MemoryCopy(source, destination, width * 4, width * 4);
                    continue;
                }
                for (int col = 0; col < width; col++)
                {
                    destination[4 * col] = source[3 * col];
                    destination[4 * col + 1] = source[3 * col + 1];
                    destination[4 * col + 2] = source[3 * col + 2];
                    destination[4 * col + 3] = 255;
                }
            }
            stagingTexture->UnlockRect(0);
            Device.Check(device.DevicePtr->UpdateTexture(stagingTexture, texture));
        }
    }
}
