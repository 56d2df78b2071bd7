/*
 * Blocks image downloads in the process's embedded browsers. The constructor registers a class
 * factory as a temporary namespace handler for http and https in the current URL moniker session.
 * The factory supplies HttpProtocol objects, which end requests for URLs ending in common image
 * extensions with an empty response and pass every other URL to the default handler. Dispose
 * unregisters the handler and releases the COM interface pointers the factory kept. HRESULT holds
 * the status codes these classes report.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal sealed class ImageDownloadBlocker : IDisposable
    {
        /// <summary>
        /// CoInternetGetSession returns the current urlmon internet session, where temporary
        /// namespace handlers apply only within this process.
        /// </summary>
        [DllImport("urlmon.dll")]
        static extern void CoInternetGetSession(uint dwSession, ref IInternetSession ifSession, uint dwReserved);

        /// <summary>
        /// Tracks whether the namespaces are registered, so setupProtocols does nothing when asked
        /// for the state it is already in.
        /// </summary>
        bool                    _registered;
        /// <summary>
        /// The same factory instance is used for registration and unregistration, because
        /// UnregisterNameSpace needs the factory that was registered.
        /// </summary>
        readonly ImageClassFactory _factory = new ImageClassFactory();
        
        public ImageDownloadBlocker()
        {
            setupProtocols(true);
        }
        
        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }
        
        void setupProtocols(bool register)
        {
            // This guard makes a second Dispose call, or a second registration, do nothing.
            if (_registered == register)
            {
                return;
            }

            IInternetSession session = null;
            CoInternetGetSession(0, ref session, 0);
            
            // The factory's class GUID serves as the CLSID for the namespace registration.
            var classId = _factory.GetType().GUID;
            // Only protocol names listed under PROTOCOLS\Handler in the classes root are
            // considered. If that key is missing, nothing is registered, but _registered is still
            // set.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"PROTOCOLS\Handler", false))
            {
                if (key != null)
                {
                    foreach (string protocol in key.GetSubKeyNames())
                    {
                        // Only http and https are intercepted, matched case-insensitively. The
                        // name is passed on with the registry's own spelling.
                        if (protocol.Equals("http",  StringComparison.OrdinalIgnoreCase) || 
                            protocol.Equals("https", StringComparison.OrdinalIgnoreCase))
                        {
                            if (register)
                            {
                                session.RegisterNameSpace(_factory, ref classId, protocol, 0, null, 0);
                            }
                            else
                            {
                                session.UnregisterNameSpace(_factory, protocol);
                            }
                        }
                    }
                }
            }
            
            _registered = register;
        }

        void dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregistration runs only when disposing is true, while ReleaseAll runs in both
                // cases.
                setupProtocols(false);
            }

            _factory.ReleaseAll();
        }
    }

    /// <summary>
    /// COM class factory for the http handler. It caches one interface pointer per requested
    /// interface type.
    /// </summary>
    internal sealed class ImageClassFactory : IClassFactory
    {
        /// <summary>
        /// Each entry holds one COM reference owned by the factory, which ReleaseAll gives back.
        /// </summary>
        readonly Dictionary<Type, IntPtr> _handlers = new Dictionary<Type, IntPtr>();

        public void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;

            // Aggregation is not supported, so a non-null outer unknown fails with
            // CLASS_E_NOAGGREGATION.
            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(HRESULT.CLASS_E_NOAGGREGATION);
            }

            // Only IInternetProtocol and IInternetProtocolRoot can be created. Any other interface
            // ID fails with E_NOINTERFACE.
            if (riid == typeof(IInternetProtocol).GUID)
            {
                ppvObject = getHandler(typeof(IInternetProtocol));
            }
            else if (riid == typeof(IInternetProtocolRoot).GUID)
            {
                ppvObject = getHandler(typeof(IInternetProtocolRoot));
            }
            else
            {
                Marshal.ThrowExceptionForHR(HRESULT.E_NOINTERFACE);
            }
        }

        public void ReleaseAll()
        {
            // Release failures are ignored so the rest still get released.
            foreach (IntPtr ptr in _handlers.Values)
            {
                try
                {
                    Marshal.Release(ptr);
                }
                catch
                {
                    //Ignore
                }
            }

            // Clearing the map after release makes the next request build a new handler rather
            // than hand out a released pointer.
            _handlers.Clear();
        }

        private IntPtr getHandler(Type type)
        {
            // A new HttpProtocol is created the first time each interface type is asked for, so
            // the two interfaces are backed by separate objects.
            if (!_handlers.ContainsKey(type))
            {
                var protocolHandler = new HttpProtocol();
                _handlers.Add(type, Marshal.GetComInterfaceForObject(protocolHandler, type));
            }

            IntPtr handler = _handlers[type];
            // This AddRef is the reference handed to the caller. The reference stored in the
            // dictionary stays with the factory.
            Marshal.AddRef(handler);
            return handler;
        }

        public void LockServer(bool fLock)
        {
            //no need
        }
    }

    /// <summary>
    /// Protocol handler that answers image URLs itself and defers every other URL to the default
    /// handler.
    /// </summary>
    internal sealed class HttpProtocol : IInternetProtocol, IInternetProtocolRoot
    {
        public void Start(string szURL, IInternetProtocolSink Sink, IInternetBindInfo pOIBindInfo, uint grfPI, uint dwReserved)
        {
            // Extensions are checked on the lowercased URL, so ".JPG" also matches. A URL with a
            // query string after the extension does not match.
            var url = szURL.ToLower();

            if (url.EndsWith(".jpg") || url.EndsWith(".gif") || url.EndsWith(".png") || url.EndsWith(".jpeg"))
            {
                // Reporting the last data with zero bytes, then S_OK with status 503, ends the
                // request without delivering any content.
                Sink.ReportData(BSCF.BSCF_LASTDATANOTIFICATION, 0, 0);
                Sink.ReportResult(HRESULT.S_OK, (uint)HttpStatusCode.ServiceUnavailable, null);
            }
            else
            {
                // Throwing INET_E_USE_DEFAULT_PROTOCOLHANDLER makes urlmon fall back to its normal
                // handler for this URL.
                Marshal.ThrowExceptionForHR(HRESULT.INET_E_USE_DEFAULT_PROTOCOLHANDLER);
            }
        }
        
        public void Continue(ref _tagPROTOCOLDATA pProtocolData)
        {
        }
        
        
        public void Abort(int hrReason, uint dwOptions)
        {
        }
        
        public void Terminate(uint dwOptions)
        {
        }
        
        public void Suspend()
        {
        }
        
        public void Resume()
        {
        }
        
        public uint Read(IntPtr pv, uint cb, out uint pcbRead)
        {
            pcbRead = 0;
            // Start never reports any data, so reads fail with a download failure code.
            Marshal.ThrowExceptionForHR(HRESULT.INET_E_DOWNLOAD_FAILURE);
            return 0;
        }
        
        public void Seek(_LARGE_INTEGER dlibMove, uint dwOrigin, out _ULARGE_INTEGER plibNewPosition)
        {
            plibNewPosition = new _ULARGE_INTEGER();
            Marshal.ThrowExceptionForHR(HRESULT.E_FAIL);
        }
        
        public void LockRequest(uint dwOptions)
        {
        }
        
        public void UnlockRequest()
        {
        }
    }

    /// <summary>
    /// HRESULT values are stored as signed 32-bit integers, the form that
    /// Marshal.ThrowExceptionForHR accepts.
    /// </summary>
    internal sealed class HRESULT
    {
        public const int S_OK                           = 0;
        public const int S_FALSE                        = 1;
        /// <summary>
        /// INET_E_DEFAULT_ACTION and INET_E_USE_DEFAULT_PROTOCOLHANDLER hold the same value.
        /// </summary>
        public const int INET_E_DEFAULT_ACTION          = -2146697199;
        public const int E_NOTIMPL                      = -2147467263;
        public const int E_NOINTERFACE                  = -2147467262;
        public const int E_FAIL                         = -2147467259;
        public const int CLASS_E_NOAGGREGATION          = -2147221232;
        public const int INET_E_DOWNLOAD_FAILURE        = -2146697208;
        public const int INET_E_USE_DEFAULT_PROTOCOLHANDLER = -2146697199;
    }
}
