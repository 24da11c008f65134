/*
 * Wraps a Direct3D 9 texture whose native resources follow the device's lifetime. The constructor
 * builds them at once unless the device is lost, then subscribes so they are rebuilt on reset and
 * released on loss. Disposing unsubscribes before releasing, while finalization only releases.
 */
using System;
using Tao.DirectX;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace D3D9Renderer
{
    public partial class Texture : IDisposable
    {
        unsafe IDirect3DTexture9* texture;
        unsafe IDirect3DTexture9* stagingTexture;
        int width;
        int height;
        Device device;

        internal unsafe IDirect3DTexture9* TexturePtr
        {
            get { return texture; }
        }

        public Texture(Device device, int width, int height) {
            this.width = width;
            this.height = height;
            this.device = device;
            // While the device is lost, creation is skipped, and the DeviceReset subscription
            // below builds the resources later.
            if (!device.TestDeviceLost())
                CreateDeviceResources(this, null);
            device.DeviceReset += CreateDeviceResources;
            device.DeviceLost += ReleaseDeviceResources;
        }

        #region IDisposable implementation
        ~Texture() { Dispose(false); }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing first stops a later reset from rebuilding textures on a disposed
                // texture.
                device.DeviceReset -= CreateDeviceResources;
                device.DeviceLost -= ReleaseDeviceResources;
                ReleaseDeviceResources(null, null);
            }
            else
                ReleaseDeviceResources(null, null);
        }

        public void Dispose()
        {
            Dispose(true);
            // The native resources are already released here, so running the finalizer would be
            // redundant.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
