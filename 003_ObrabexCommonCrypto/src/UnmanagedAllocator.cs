using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace Obrabex.Common.Crypto
{

    /// <summary>
    /// Owns CoTaskMem blocks and marshalled structures and releases them together. Every pointer it
    /// hands out becomes invalid after Dispose.
    /// </summary>
    public sealed class UnmanagedAllocator : CriticalFinalizerObject, IDisposable
    {

        private struct Allocation
        {
            public IntPtr Ptr;
            public int Size;
        }

        private struct DestroyEntry
        {
            public IntPtr Ptr;
            public Type DataType;
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public UnmanagedAllocator()
        {
            _allocator = new List<Allocation>();
            _destroy = new List<DestroyEntry>();
        }

        ~UnmanagedAllocator()
        {
            // SuppressFinalize is called inside the finalizer, so it only matters if
            // Dispose(false) was ever reached some other way.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clear up all unmanaged memory and completely destroy the instance.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public void Dispose()
        {
            Dispose(true);
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private void Dispose(bool dispose)
        {
            // Destroy structures
            if (_destroy != null)
            {
                // Structures are destroyed in reverse order before their memory is freed.
                // Destroying them after the free would touch released memory.
                for (var i = _destroy.Count - 1; i >= 0; --i)
                {
                    Marshal.DestroyStructure(_destroy[i].Ptr, _destroy[i].DataType);
                }
                // Both lists are set to null, so a second Dispose does nothing. Calling Alloc or
                // StructureToPtr after that throws NullReferenceException.
                _destroy = null;
            }

            // Wipe and free memory
            if (_allocator != null)
            {
                foreach (var it in _allocator)
                {
                    // Each block is zeroed before it is freed, so secrets do not stay in released
                    // memory.
                    Secret.Zeroize(it.Ptr, it.Size);
                    Marshal.FreeCoTaskMem(it.Ptr);
                }
                _allocator = null;
            }
        }

        /// <summary>
        /// Marshals the structure to unmanaged memory and registers it for destruction on dispose.
        /// </summary>
        /// <param name="structure">Structure object to push</param>
        /// <param name="address">Address in unmanaged memory where the structure resides</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public void StructureToPtr(object structure, IntPtr address)
        {
            if (structure != null)
            {
                // fDeleteOld is false because the target memory is new and holds no structure to
                // free.
                Marshal.StructureToPtr(structure, address, false);
                _destroy.Add(new DestroyEntry
                {
                    DataType = structure.GetType(),
                    Ptr = address
                });
            }
        }

        /// <summary>
        /// Marshals the structure to the array element arrayStart[index].
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public void StructureToArrayElement(object structure, IntPtr arrayStart, int index)
        {

            if (structure != null)
            {
                // The stride comes from the size of this structure, so all elements in the array
                // must have the same marshalled size.
                IntPtr address = new IntPtr((long)arrayStart + index * Marshal.SizeOf(structure));
                StructureToPtr(structure, address);
            }
        }

        /// <summary>
        /// Marshals data from a managed byte array to a structure.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static T ArrayToStructure<T>(byte[] buffer)
        {
            var gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            var result = (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
            // The handle is freed only on success. If PtrToStructure throws, the buffer stays
            // pinned.
            gcHandle.Free();
            return result;
        }

        /// <summary>
        /// Copies the byte array to unmanaged memory. May return IntPtr.Zero. 
        /// The allocator MUST stay alive until pointer is no longer required.
        /// </summary>
        /// <param name="data">Can be null.</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public IntPtr AllocAndCopy(byte[] data)
        {
            if (data == null)
                return IntPtr.Zero;
            var p = Alloc(data.Length);
            Marshal.Copy(data, 0, p, data.Length);
            return p;
        }

        /// <summary>
        /// Obtains unmanaged memory from the CoTasks allocator and makes sure it gets released.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public IntPtr Alloc(int size)
        {
            // A zero size returns IntPtr.Zero and records nothing. Callers must accept a null
            // pointer for empty data.
            if (size == 0)
                return IntPtr.Zero;
            var p = Marshal.AllocCoTaskMem(size);
            _allocator.Add(new Allocation { Ptr = p, Size = size });
            return p;
        }

        private List<Allocation> _allocator;
        private List<DestroyEntry> _destroy;
    }
}
