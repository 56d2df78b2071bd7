/*
 * Declares IUnknown-based managed views of the interfaces the image protocol handler needs: a
 * class factory that hands out instances, the protocol interface urlmon drives through Start, Read
 * and Terminate, and the sink through which progress, data and the final result are reported.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    // urlmon / COM interfaces for the image protocol handler. Methods must stay in declared order to match the native vtable.

    [ComImport]
    [Guid("00000001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);
        void LockServer(bool fLock);
    }

    [ComImport]
    [Guid("79EAC9E3-BAF9-11CE-8C82-00AA004BA90B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetProtocolRoot
    {
        /// <summary>
        /// The URL arrives as a null-terminated UTF-16 string, and results go back through the Sink
        /// passed here.
        /// </summary>
        void Start([MarshalAs(UnmanagedType.LPWStr)] string szURL, IInternetProtocolSink Sink, IInternetBindInfo pOIBindInfo, uint grfPI, uint dwReserved);
        void Continue(ref _tagPROTOCOLDATA pProtocolData);
        void Abort(int hrReason, uint dwOptions);
        void Terminate(uint dwOptions);
        void Suspend();
        void Resume();
    }

    [ComImport]
    [Guid("79EAC9E4-BAF9-11CE-8C82-00AA004BA90B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetProtocol : IInternetProtocolRoot
    {
        /// <summary>
        /// A managed interface deriving from a COM interface does not inherit its vtable slots, so
        /// the six root methods are declared again with new, in the same order, ahead of the slots
        /// IInternetProtocol adds.
        /// </summary>
        new void Start([MarshalAs(UnmanagedType.LPWStr)] string szURL, IInternetProtocolSink Sink, IInternetBindInfo pOIBindInfo, uint grfPI, uint dwReserved);
        new void Continue(ref _tagPROTOCOLDATA pProtocolData);
        new void Abort(int hrReason, uint dwOptions);
        new void Terminate(uint dwOptions);
        new void Suspend();
        new void Resume();
        /// <summary>
        /// PreserveSig returns the raw HRESULT as a uint instead of throwing, so success codes
        /// other than S_OK, such as S_FALSE at end of data, reach the caller.
        /// </summary>
        [PreserveSig]
        uint Read(IntPtr pv, uint cb, out uint pcbRead);
        void Seek(_LARGE_INTEGER dlibMove, uint dwOrigin, out _ULARGE_INTEGER plibNewPosition);
        void LockRequest(uint dwOptions);
        void UnlockRequest();
    }

    [ComImport]
    [Guid("79EAC9E5-BAF9-11CE-8C82-00AA004BA90B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetProtocolSink
    {
        void Switch(ref _tagPROTOCOLDATA pProtocolData);
        void ReportProgress(uint ulStatusCode, [MarshalAs(UnmanagedType.LPWStr)] string szStatusText);
        void ReportData(BSCF grfBSCF, uint ulProgress, uint ulProgressMax);
        void ReportResult(int hrResult, uint dwError, [MarshalAs(UnmanagedType.LPWStr)] string szResult);
    }
}
