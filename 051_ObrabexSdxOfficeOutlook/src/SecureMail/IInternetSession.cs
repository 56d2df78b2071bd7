/*
 * COM session interface for registering and unregistering protocol namespace handlers and MIME
 * filters through class factories, creating bindings, and getting or setting session options.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    [ComImport()]
    [Guid("79eac9e7-baf9-11ce-8c82-00aa004ba90b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetSession
    {
        /// <summary>
        /// cPatterns gives the number of entries in ppwzPatterns, which is marshalled as an array
        /// of wide strings.
        /// </summary>
        void RegisterNameSpace([MarshalAs(UnmanagedType.Interface)] IClassFactory pCF, ref Guid rclsid, [MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol, uint cPatterns, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] ppwzPatterns, uint dwReserved);
        void UnregisterNameSpace([MarshalAs(UnmanagedType.Interface)] IClassFactory pCF, [MarshalAs(UnmanagedType.LPWStr)] string pszProtocol);
        void RegisterMimeFilter([MarshalAs(UnmanagedType.Interface)] IClassFactory pCF, ref Guid rclsid, [MarshalAs(UnmanagedType.LPWStr)] string pwzType);
        void UnregisterMimeFilter([MarshalAs(UnmanagedType.Interface)] IClassFactory pCF, [MarshalAs(UnmanagedType.LPWStr)] string pwzType);
        /// <summary>
        /// Several arguments are raw IntPtr values, so callers manage those pointers and their
        /// lifetimes themselves.
        /// </summary>
        void CreateBinding(IntPtr pBC, [MarshalAs(UnmanagedType.LPWStr)] string szUrl, IntPtr pUnkOuter, IntPtr ppUnk, IInternetProtocol ppOInetProt, uint dwOption);
        /// <summary>
        /// The buffer is a raw pointer whose byte length is passed beside it; the get call below
        /// uses the same shape.
        /// </summary>
        void SetSessionOption(uint dwOption, IntPtr pBuffer, uint dwBufferLength, uint dwReserved);
        void GetSessionOption(uint dwOption, IntPtr pBuffer, uint pdwBufferLength, uint dwReserved);
    }
}
