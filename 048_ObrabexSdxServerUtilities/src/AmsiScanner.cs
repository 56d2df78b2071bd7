/*
 * Scans the content of a stream through the Windows Antimalware Scan Interface and reports the
 * verdict with the name of the provider that gave it. AmsiScanner keeps one CAntimalware COM
 * object for its whole life and reuses it for every Scan call. Each call wraps the stream in an
 * AmsiStream, which answers the engine's attribute and read callbacks. The result comes back as an
 * AmsiScanResult. The provider object is released after every call, and the shared engine object
 * is released only by Dispose, so Scan cannot work after Dispose has nulled it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrabex.Sdx.Server.Utilities
{
    public class AmsiScanResult
    {
        public readonly AmsiResult Result;
        public readonly string ProviderName;

        /// <summary>
        /// Under the AMSI result scale, 32768 is the "detected" value, so only results at or above
        /// it count as malware; lower values such as clean or not-detected give false.
        /// </summary>
        public bool IsMalware => (int)Result >= 32768;

        public AmsiScanResult(string providerName, AmsiResult res)
        {
            ProviderName = providerName;
            Result = res;
        }

        public override string ToString()
        {
            // When DisplayName failed, ProviderName is null, and the interpolation renders it as
            // empty text, giving "(value by )".
            return $"({Result} by {ProviderName})";
        }
    }

    public partial class AmsiScanner : IDisposable
    {
        readonly string _appname;
        /// <summary>
        /// The same COM object serves every Scan call; Dispose releases it and sets it to null.
        /// </summary>
        CAntimalware _classAntimalware;

        // Microsoft-approved way of testing a windows defender setup is to try to scan this test string

        public string Eicar
        {
            // A new string is assembled on every get, by appending the literal to the leading
            // character; encode it into a stream to pass it to Scan.
            get 
            {
                var sb = new StringBuilder();
                sb.Append('X');
                sb.Append(@"5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
                return sb.ToString();
            }
        }

        public AmsiScanner(string appname)
        {
            _appname = appname;
            _classAntimalware = new CAntimalware();
        }

        /// <summary>
        /// The name is reported to the engine as the content name. The data stream must be
        /// non-null, because the AmsiStream constructor throws otherwise. It must also support
        /// Length and Seek, because the engine's callbacks use both.
        /// </summary>
        public AmsiScanResult Scan(string name, Stream data)
        {
            IAntimalwareProvider provider = null;
            IAmsiStream amsiStream = new AmsiStream(_appname, data, name);
            IAntiMalware antiMalware = null;

            try
            {
                // Casting the runtime callable wrapper to a COM interface queries the object for
                // IAntiMalware; "as" yields null if the object does not support it.
                antiMalware = (object)_classAntimalware as IAntiMalware;

                AmsiResult res;
                // A failing HRESULT becomes an exception here, and the finally block still
                // releases the provider if one was returned.
                Marshal.ThrowExceptionForHR(antiMalware.Scan(amsiStream, out res, out provider));

                IntPtr namePtr = new IntPtr();
                string providerName = null;
                // DisplayName returns an HRESULT, and only a non-negative value means the pointer
                // holds a task-allocated string. That string is copied, then freed with
                // FreeCoTaskMem. On failure, providerName stays null.
                if (provider.DisplayName(ref namePtr) >= 0)
                {
                    providerName = Marshal.PtrToStringUni(namePtr);
                    Marshal.FreeCoTaskMem(namePtr);
                }

                return new AmsiScanResult(providerName, res);
            }
            finally
            {
                // The provider wrapper is released on every call, whether the scan succeeded or
                // threw, so per-call COM references do not build up.
                if (provider != null)
                {
                    Marshal.ReleaseComObject(provider);
                }
            }
        }

        public void Dispose()
        {
            // The null check and the reset below make a second Dispose call do nothing.
            if (_classAntimalware != null)
            {
                Marshal.ReleaseComObject(_classAntimalware);
                _classAntimalware = null;
            }
        }

        /// <summary>
        /// These values are passed to and from native code as integers, so their order must match
        /// the native AMSI_ATTRIBUTE enumeration. GetAttribute answers only app name, content name,
        /// content size and session.
        /// </summary>
        private enum AMSI_ATTRIBUTE
        {
            AMSI_ATTRIBUTE_APP_NAME = 0,
            AMSI_ATTRIBUTE_CONTENT_NAME,
            AMSI_ATTRIBUTE_CONTENT_SIZE,
            AMSI_ATTRIBUTE_CONTENT_ADDRESS,
            AMSI_ATTRIBUTE_SESSION,
            AMSI_ATTRIBUTE_REDIRECT_CHAIN_SIZE,
            AMSI_ATTRIBUTE_REDIRECT_CHAIN_ADDRESS,
            AMSI_ATTRIBUTE_ALL_SIZE,
            AMSI_ATTRIBUTE_ALL_ADDRESS,
            AMSI_ATTRIBUTE_QUIET
        };

        /// <summary>
        /// AmsiStream implements this interface and native code calls it. The GUID and the order of
        /// the methods define the vtable, so methods must not be reordered.
        /// </summary>
        [Guid("3e47f2e5-81d4-4d3b-897f-545096770373"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IAmsiStream
        {
            /// <summary>
            /// SizeParamIndex = 1 tells the marshaler that dataSize gives the length of the data
            /// buffer.
            /// </summary>
            [PreserveSig]
            int GetAttribute([In]                                    AMSI_ATTRIBUTE attribute,
                             [In]                                    int dataSize,
                             [Out, MarshalAs(UnmanagedType.LPArray,  SizeParamIndex = 1)]
                                                                     byte[] data,
                             out int retData);

            [PreserveSig]
            int Read([In]                                            long position,
                     [In]                                            int size,
                     [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
                                                                     byte[] buffer,
                     out int readSize);
        };

        /// <summary>
        /// ComImport marks this as the engine object's own interface; PreserveSig keeps HRESULTs as
        /// plain int return values.
        /// </summary>
        [ComImport, Guid("82d29c2e-f062-44e6-b5c9-3d9a2f24a2df"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IAntiMalware
        {
            [PreserveSig]
            int Scan([MarshalAs(UnmanagedType.Interface)] IAmsiStream stream, out AmsiResult result, [MarshalAs(UnmanagedType.Interface)] out IAntimalwareProvider provider);

            [PreserveSig]
            void CloseSession(ulong session);
        }

        /// <summary>
        /// Only DisplayName is called here; Scan and CloseSession still occupy their vtable slots
        /// ahead of it.
        /// </summary>
        [Guid("b2cabfe3-fe04-42b1-a5df-08d483d4d125"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IAntimalwareProvider
        {
            [PreserveSig]
            int Scan([In, MarshalAs(UnmanagedType.Interface)] IAmsiStream stream, out AmsiResult result);

            [PreserveSig]
            void CloseSession(ulong session);

            [PreserveSig]
            int DisplayName(ref IntPtr displayName);
        }

        /// <summary>
        /// Presents one stream to the engine: attributes come from the fields, and content comes
        /// from positioned reads.
        /// </summary>
        class AmsiStream : IAmsiStream
        {
            readonly string _appname;
            readonly Stream _input;
            readonly string _name;

            /// <summary>
            /// Pairs the caller's buffer capacity with the buffer itself so WriteAttribute can
            /// check the size before copying.
            /// </summary>
            [StructLayout(LayoutKind.Auto)]
            internal struct AttributeBuffer
            {
                public int dataSize;
                public byte[] data;
            }

            /// <summary>
            /// Strings are sent as UTF-16 with a terminator. For example, the app name "Svc"
            /// becomes 8 bytes. If dataSize is below 8, the call returns the insufficient-buffer
            /// HRESULT with retData = 8. Unlisted attributes return E_NOTIMPL.
            /// </summary>
            public int GetAttribute(AMSI_ATTRIBUTE attribute, int dataSize, byte[] data, out int retData)
            {
                AttributeBuffer buffer;
                buffer.dataSize = dataSize;
                buffer.data = data;
                switch (attribute)
                {
                    case AMSI_ATTRIBUTE.AMSI_ATTRIBUTE_APP_NAME:
                        // A null _appname concatenates as empty text, so the engine then gets only
                        // the 2-byte terminator; the same holds for a null name below.
                        return WriteAttribute(Encoding.Unicode.GetBytes(_appname + "\0"), out retData, ref buffer);
                    case AMSI_ATTRIBUTE.AMSI_ATTRIBUTE_CONTENT_NAME:
                        return WriteAttribute(Encoding.Unicode.GetBytes(_name + "\0"), out retData, ref buffer);
                    case AMSI_ATTRIBUTE.AMSI_ATTRIBUTE_CONTENT_SIZE:
                        // The size is a long converted by BitConverter into 8 bytes in machine
                        // byte order; a stream without Length throws here.
                        return WriteAttribute(BitConverter.GetBytes(_input.Length), out retData, ref buffer);
                    case AMSI_ATTRIBUTE.AMSI_ATTRIBUTE_SESSION:
                        // The session is a zero-filled, pointer-sized value.
                        return WriteAttribute(new byte[IntPtr.Size], out retData, ref buffer);
                    default:
                        retData = 0;
                        // E_NOTIMPL
                        return unchecked((int)0x80004001);
                }
            }

            /// <summary>
            /// Every read seeks to the absolute position the engine asks for, so the stream's
            /// current position before the call does not matter. A read may return fewer bytes than
            /// requested; readSize reports the real count, and the HRESULT is always 0.
            /// </summary>
            public int Read(long position, int size, byte[] buffer, out int readSize)
            {
                _input.Seek(position, SeekOrigin.Begin);
                readSize = _input.Read(buffer, 0, size);
                return 0;
            }

            public AmsiStream(string appname, Stream input, string name)
            {
                _appname = appname;
                _input = input ?? throw new ArgumentNullException(nameof(input));
                _name = name;
            }

            // HRESULT_FROM_WIN32(ERROR_INSUFFICIENT_BUFFER)
            internal static int WriteAttribute(byte[] source, out int written, ref AttributeBuffer buffer)
            {
                // The required size is reported even on failure, so the caller can retry with a
                // larger buffer.
                written = source.Length;
                if (buffer.dataSize < source.Length)
                {
                    return unchecked((int)0x8007007A);
                }

                // The bytes are copied to the start of the caller's array; any bytes beyond
                // source.Length are left untouched.
                Array.Copy(source, buffer.data, source.Length);
                return 0;
            }
        }
    }
}
