/*
 * Declares the crypt32 CryptSignMessage entry point and the structures it takes, laid out
 * sequentially so that their fields match the native layout in order.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrabex.Common.Crypto
{
    /// <summary>crypt32 message signing (Windows only).</summary>
    internal static class X509Native
    {
        /// <summary>
        /// Flags for CRYPT_SIGN_MESSAGE_PARA.dwFlags.
        /// </summary>
        internal const int CRYPT_MESSAGE_KEYID_SIGNER_FLAG = 0x4;
        internal const int CRYPT_MESSAGE_SILENT_KEYSET_FLAG = 0x40;

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPT_ALGORITHM_IDENTIFIER
        {
            /// <summary>
            /// LPStr marshals the OID as an ANSI, null-terminated string.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPTOAPI_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPT_ATTRIBUTE
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pszObjId;
            public int cValue;
            public IntPtr rgValue;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPT_SIGN_MESSAGE_PARA
        {
            /// <summary>
            /// By the Win32 convention, cbSize must hold the structure's marshalled size before the
            /// call.
            /// </summary>
            public int cbSize;
            public int dwMsgEncodingType;
            public IntPtr pSigningCert;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public IntPtr pvHashAuxInfo;
            public int cMsgCert;
            public IntPtr rgpMsgCert;
            public int cMsgCrl;
            public IntPtr rgpMsgCrl;
            public int cAuthAttr;
            public IntPtr rgAuthAttr;
            public int cUnauthAttr;
            public IntPtr rgUnauthAttr;
            public int dwFlags;
            public IntPtr dwInnerContentType;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a false return failed. The usual
        /// pattern calls once with a null pbSignedBlob so that pcbSignedBlob receives the needed
        /// size, then calls again with a buffer of that size. rgpbToBeSigned and rgcbToBeSigned are
        /// parallel arrays of cToBeSigned pointers and lengths.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CryptSignMessage(ref CRYPT_SIGN_MESSAGE_PARA pSignPara,
            [MarshalAs(UnmanagedType.Bool)] bool fDetachedSignature, int cToBeSigned, IntPtr[] rgpbToBeSigned,
            int[] rgcbToBeSigned, byte[] pbSignedBlob, ref int pcbSignedBlob);
    }
}
