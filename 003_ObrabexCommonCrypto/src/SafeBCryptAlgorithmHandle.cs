/*
 * Owns a BCrypt algorithm provider handle; releasing it calls BCryptCloseAlgorithmProvider and
 * reports success only when that returns zero.
 */
using Microsoft.Win32.SafeHandles;

namespace Obrabex.Common.Crypto
{
    internal sealed class SafeBCryptAlgorithmHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeBCryptAlgorithmHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.BCryptCloseAlgorithmProvider(handle, 0) == 0;
        }
    }
}
