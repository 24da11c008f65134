/*
 * Part of the DirectShow stand-in: how its objects are reached through interface pointers. An
 * interface pointer points at a cell holding a GCHandle of the managed object; the interface
 * structs (Interfaces.cs) call the object through their nested Impl interface. An object hands
 * out the interfaces whose Impl it implements, counts references like COM and frees the cell
 * when the count drops to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static DirectShow.Api;

namespace DirectShow
{
    public abstract unsafe class ComObject
    {
        static readonly Dictionary<Type, Guid[]> interfaceIds = new Dictionary<Type, Guid[]>();

        IntPtr cell;
        int references;

        /// <summary>
        /// The object behind an interface pointer.
        /// </summary>
        public static ComObject Of(void* pointer)
        {
            return Of(*(IntPtr*)pointer);
        }

        internal static ComObject Of(IntPtr handle)
        {
            return (ComObject)GCHandle.FromIntPtr(handle).Target;
        }

        public int QueryInterface(Guid iid, void** ppv)
        {
            *ppv = null;
            if (!Supports(iid))
                return E_NOINTERFACE;
            lock (this)
            {
                if (cell == IntPtr.Zero)
                {
                    cell = Marshal.AllocHGlobal(IntPtr.Size);
                    *(IntPtr*)cell = GCHandle.ToIntPtr(GCHandle.Alloc(this));
                }
                references++;
                *ppv = (void*)cell;
            }
            return S_OK;
        }

        /// <summary>
        /// An interface pointer to this object, with one reference for the caller to release.
        /// </summary>
        public T* Interface<T>() where T : unmanaged
        {
            T* pointer;
            Marshal.ThrowExceptionForHR(QueryInterface(IidOf(typeof(T)), (void**)&pointer));
            return pointer;
        }

        public uint AddRef()
        {
            lock (this)
                return (uint)++references;
        }

        public uint Release()
        {
            lock (this)
            {
                if (--references == 0)
                {
                    GCHandle.FromIntPtr(*(IntPtr*)cell).Free();
                    Marshal.FreeHGlobal(cell);
                    cell = IntPtr.Zero;
                }
                return (uint)references;
            }
        }

        bool Supports(Guid iid)
        {
            Guid[] ids;
            lock (interfaceIds)
            {
                if (!interfaceIds.TryGetValue(GetType(), out ids))
                {
                    ids = GetType().GetInterfaces()
                        .Where(x => x.Name == "Impl" && x.DeclaringType != null)
                        .Select(x => IidOf(x.DeclaringType))
                        .ToArray();
                    interfaceIds.Add(GetType(), ids);
                }
            }
            return ids.Contains(iid);
        }
    }
}
