/*
 * Part of the WindowsMediaLib stand-in (see Writer.cs): makes its writer and its samples COM
 * objects, as the real ones are, so that callers can release them with Marshal.ReleaseComObject.
 * Such an object is a cell in unmanaged memory: a pointer to a table of functions, then a
 * GCHandle of a Holder with the managed object and its reference count. The writer's table has
 * only QueryInterface, AddRef and Release; QueryInterface answers IUnknown itself and hands the
 * stand-in's interfaces over to the runtime's COM wrapper of the managed object. A sample's table
 * also serves INSSBuffer itself, so that a sample handed out through the writer's wrapper stays a
 * COM object for the caller.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace WindowsMediaLib
{
    static class ComObjects
    {
        const int E_NOINTERFACE = unchecked((int)0x80004002);
        static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-c000-000000000046");

        class Holder
        {
            public object Target;
            public IntPtr Inner;
            public int References = 1;
        }

        delegate int QueryInterfaceFunc(IntPtr self, ref Guid iid, out IntPtr ppv);
        delegate int ReferenceFunc(IntPtr self);
        delegate int SetLengthFunc(IntPtr self, int length);
        delegate int GetBufferFunc(IntPtr self, out IntPtr buffer);

        // The delegates stay referenced here for as long as the tables point at them.
        static readonly Delegate[] functions =
        {
            new QueryInterfaceFunc(QueryInterface), new ReferenceFunc(AddRef), new ReferenceFunc(Release),
            new SetLengthFunc(SetLength), new GetBufferFunc(GetBuffer),
        };
        static readonly IntPtr unknownTable = Table(3);
        static readonly IntPtr sampleTable = Table(5);

        static IntPtr Table(int count)
        {
            var table = Marshal.AllocHGlobal(count * IntPtr.Size);
            for (int i = 0; i < count; i++)
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(functions[i]));
            return table;
        }

        /// <summary>
        /// A runtime wrapper (RCW) of a new COM object for target: a Sample serves INSSBuffer
        /// through the sample table, anything else its interfaces through its own COM wrapper.
        /// </summary>
        public static object Wrap(object target)
        {
            var sample = target is Sample;
            var holder = new Holder { Target = target, Inner = sample ? IntPtr.Zero : Marshal.GetIUnknownForObject(target) };
            var cell = Marshal.AllocHGlobal(2 * IntPtr.Size);
            Marshal.WriteIntPtr(cell, sample ? sampleTable : unknownTable);
            Marshal.WriteIntPtr(cell, IntPtr.Size, GCHandle.ToIntPtr(GCHandle.Alloc(holder)));
            var wrapper = Marshal.GetObjectForIUnknown(cell);
            Release(cell);
            return wrapper;
        }

        /// <summary>
        /// The managed object behind a wrapper that Wrap made.
        /// </summary>
        public static object TargetOf(object wrapper)
        {
            var cell = Marshal.GetIUnknownForObject(wrapper);
            try
            {
                return Of(cell).Target;
            }
            finally
            {
                Marshal.Release(cell);
            }
        }

        static Holder Of(IntPtr cell)
        {
            return (Holder)GCHandle.FromIntPtr(Marshal.ReadIntPtr(cell, IntPtr.Size)).Target;
        }

        static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
        {
            var holder = Of(self);
            var id = iid;
            ppv = IntPtr.Zero;
            if (id != IID_IUnknown && !holder.Target.GetType().GetInterfaces().Any(x => x.GUID == id))
                return E_NOINTERFACE;
            if (id != IID_IUnknown && holder.Inner != IntPtr.Zero)
                return Marshal.QueryInterface(holder.Inner, ref iid, out ppv);
            AddRef(self);
            ppv = self;
            return 0;
        }

        static int AddRef(IntPtr self)
        {
            return Interlocked.Increment(ref Of(self).References);
        }

        static int Release(IntPtr self)
        {
            var holder = Of(self);
            var count = Interlocked.Decrement(ref holder.References);
            if (count == 0)
            {
                GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size)).Free();
                Marshal.FreeHGlobal(self);
                if (holder.Inner != IntPtr.Zero)
                    Marshal.Release(holder.Inner);
                (holder.Target as IDisposable)?.Dispose();
            }
            return count;
        }

        static int SetLength(IntPtr self, int length)
        {
            try
            {
                ((INSSBuffer)Of(self).Target).SetLength(length);
                return 0;
            }
            catch (Exception e)
            {
                return Marshal.GetHRForException(e);
            }
        }

        static int GetBuffer(IntPtr self, out IntPtr buffer)
        {
            ((INSSBuffer)Of(self).Target).GetBuffer(out buffer);
            return 0;
        }
    }
}
