/*
 * Wraps memory from the Windows global heap in a SafeHandle that wipes the whole block with
 * Secret.Zeroize before freeing it with Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Obrabex.Common.Crypto
{
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    internal class ZeroizingMemoryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        // Default constructor required for P/Invoke
        private ZeroizingMemoryHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Adopts an existing pointer; with ownsHandle false the SafeHandle does not call
        /// ReleaseHandle, so the block is neither wiped nor freed here.
        /// </summary>
        internal ZeroizingMemoryHandle(IntPtr handle, bool ownsHandle)
            : base(ownsHandle)
        {
            SetHandle(handle);
        }

        /// <summary>
        ///     Wipe and free the memory.
        /// </summary>
        /// <returns>(bool)</returns>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            if (!IsInvalid)
            {
                // GlobalSize gives the allocated block size, which can exceed the requested size,
                // so the whole block is wiped; a size of 0 skips the wipe, but the memory is still
                // freed.
                var len = (int)NativeMethods.GlobalSize(handle).ToUInt32();
                if (len > 0)
                    Secret.Zeroize(handle, len);
                Marshal.FreeHGlobal(handle);
            }
            return true;
        }
    }
}
