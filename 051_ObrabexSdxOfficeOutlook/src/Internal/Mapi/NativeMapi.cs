/*
 * Declares the MAPI32.DLL entry points, constants, structures and COM interfaces behind the
 * converter path in MapiToMimeStm. Native functions are bound by P/Invoke, and structures mirror
 * native layouts field by field. COM interfaces are declared IUnknown-based, so each method binds
 * to a vtable slot by its position. HrGetOneProp and MAPIFreeBuffer have both decorated 32-bit and
 * undecorated 64-bit export names, and public wrappers pick one from a flag the caller supplies.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrabex.Sdx.Office.Outlook.Internal.Mapi
{
    internal sealed partial class NativeMapi
    {
        /// <summary>
        /// https://docs.microsoft.com/en-us/office/client-developer/outlook/mapi/mapi-error-codes
        /// </summary>
        public const uint MAPI_E_NOT_FOUND = 0x8004010F;

        #region NativeMethods

        /// <summary>
        /// The two overloads bind the same export: IntPtr.Zero passes no init structure, the other
        /// passes a pointer to a MAPIINIT_0. Every successful call must be paired with one
        /// MAPIUninitialize.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPIInitialize", PreserveSig = true)]
        public static extern int MAPIInitialize(IntPtr lpMapiInit);

        /// <summary>
        /// Its ulFlags field is where a value such as MapiInitializeFlags.MAPI_NO_COINIT goes.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPIInitialize", PreserveSig = true)]
        public static extern int MAPIInitialize(ref MAPIINIT_0 lpMapiInit);

        /// <summary>
        /// writeConverter calls this in its finally block, so it runs once for each successful
        /// MAPIInitialize there, even when the conversion throws.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPIUninitialize", PreserveSig = true)]
        public static extern void MAPIUninitialize();

        /// <summary>
        /// The logged-on session comes back through the out parameter as an IMapiSession. Flags are
        /// combinations from MapiLogonFlags such as MAPI_SIMPLE_DEFAULT.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPILogonEx", PreserveSig = true)]
        public static extern IntPtr MAPILogonEx(IntPtr handle, string user, string password, int flags, out IMapiSession session);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPILogoff", PreserveSig = true)]
        public static extern int MAPILogoff(IntPtr sess, IntPtr hwnd, int flg, int rsv);

        /// <summary>
        /// This is the decorated stdcall name exported by 32-bit MAPI32.DLL. The suffix is the byte
        /// size of the arguments: a pointer, a uint and an out pointer at 4 bytes each give 12.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "HrGetOneProp@12")]
        static extern int HrGetOneProp32(IntPtr pmp, uint ulPropTag, out IntPtr ppProp);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPIFreeBuffer@4")]
        static extern void MAPIFreeBuffer32(IntPtr lpBuffer);

        /// <summary>
        /// Undecorated name, as exported by 64-bit MAPI32.DLL, where stdcall decoration is not
        /// applied.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "HrGetOneProp")]
        static extern int HrGetOneProp64(IntPtr pmp, uint ulPropTag, out IntPtr ppProp);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPIFreeBuffer")]
        static extern void MAPIFreeBuffer64(IntPtr lpBuffer);

        /// <summary>
        /// Picks the export by is64Bit, which must match the process bitness. On success, ppProp
        /// points to a MAPI-allocated property value that must later be passed to MAPIFreeBuffer
        /// with the same flag.
        /// </summary>
        public static int HrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppProp, bool is64Bit)
        {
            if (is64Bit)
            {
                return HrGetOneProp64(pmp, ulPropTag, out ppProp);
            }
            else
            {
                return HrGetOneProp32(pmp, ulPropTag, out ppProp);
            }
        }

        /// <summary>
        /// Frees a MAPI buffer through the export that matches is64Bit. If the flag names an export
        /// the loaded MAPI32.DLL lacks, the call throws EntryPointNotFoundException.
        /// </summary>
        public static void MAPIFreeBuffer(IntPtr lpBuffer, bool is64Bit)
        {
            if (is64Bit)
            {
                MAPIFreeBuffer64(lpBuffer);
            }
            else
            {
                MAPIFreeBuffer32(lpBuffer);
            }
        }

        #endregion NativeMethods

        /// <summary>
        /// writeConverter passes this to Type.GetTypeFromCLSID so that Activator.CreateInstance can
        /// create the converter COM object.
        /// </summary>
        public static Guid CLSID_IConverterSession = new Guid("{4e3a7680-b77a-11d0-9da5-00c04fd65685}");
        /// <summary>
        /// Same value as the Guid attribute on IConverterSession below.
        /// </summary>
        public static Guid IID_IConverterSession = new Guid("{4b401570-b77b-11d0-9da5-00c04fd65685}");

        #region Constants

        /// <summary>
        /// Bit flags for MAPILogonEx, combined with bitwise OR.
        /// </summary>
        internal sealed class MapiLogonFlags
        {
            public static int MAPI_LOGON_UI = 0x00000001;
            public static int MAPI_NEW_SESSION = 0x00000002;
            public static int MAPI_ALLOW_OTHERS = 0x00000008;
            public static int MAPI_EXPLICIT_PROFILE = 0x00000010;
            public static int MAPI_EXTENDED = 0x00000020;
            public static int MAPI_FORCE_DOWNLOAD = 0x00001000;
            public static int MAPI_SERVICE_UI_ALWAYS = 0x00002000;
            public static int MAPI_NO_MAIL = 0x00008000;
            public static int MAPI_NT_SERVICE = 0x00010000;
            public static int MAPI_PASSWORD_UI = 0x00020000;
            public static int MAPI_TIMEOUT_SHORT = 0x00100000;

            /// <summary>
            /// Logon UI, forced download and allowing others to share the session: 0x1 | 0x1000 |
            /// 0x8 = 0x1009.
            /// </summary>
            public static int MAPI_SIMPLE_DEFAULT = NativeMapi.MapiLogonFlags.MAPI_LOGON_UI | NativeMapi.MapiLogonFlags.MAPI_FORCE_DOWNLOAD | NativeMapi.MapiLogonFlags.MAPI_ALLOW_OTHERS;
            /// <summary>
            /// A new session with an explicit profile and forced download: 0x2 | 0x1000 | 0x10 =
            /// 0x1012.
            /// </summary>
            public static int MAPI_SIMPLE_EXPLICIT = NativeMapi.MapiLogonFlags.MAPI_NEW_SESSION | NativeMapi.MapiLogonFlags.MAPI_FORCE_DOWNLOAD | NativeMapi.MapiLogonFlags.MAPI_EXPLICIT_PROFILE;

            public MapiLogonFlags()
            {
            }
        }

        internal sealed class MapiInitializeFlags
        {
            /// <summary>
            /// Asks MAPIInitialize not to initialize COM itself; it is set in MAPIINIT_0.ulFlags.
            /// </summary>
            public static int MAPI_NO_COINIT = 0x00000008;

            public MapiInitializeFlags()
            {
            }
        }

        #endregion Constants

        #region Structs
        /// <summary>
        /// Argument for the ref overload of MAPIInitialize. The field order and the 32-bit widths
        /// follow the native structure.
        /// </summary>
        public struct MAPIINIT_0
        {
            public uint ulVersion;
            public uint ulFlags;
        }

        /// <summary>
        /// A counted byte buffer: cb bytes starting at the unmanaged address lpb.
        /// </summary>
        internal struct SBinary
        {
            public uint cb;
            public IntPtr lpb;

            public byte[] AsBytes
            {
                get
                {
                    // Copies cb bytes one at a time out of unmanaged memory. A cb of 0 gives an
                    // empty array without reading lpb.
                    var bytes = new byte[cb];
                    for (var i = 0; i < cb; ++i)
                    {
                        bytes[i] = Marshal.ReadByte(lpb, i);
                    }
                    return bytes;
                }
            }

            /// <summary>
            /// Allocates cb bytes with AllocHGlobal and copies data in, so a 3-byte array gives cb
            /// 3 and 3 allocated bytes. The caller owns the memory and must free it with
            /// SBinaryRelease. A null array throws when its Length is read.
            /// </summary>
            public static SBinary SBinaryCreate(byte[] data)
            {
                var result = new SBinary();
                result.cb = (uint)data.Length;
                result.lpb = Marshal.AllocHGlobal((int)result.cb);
                for (var i = 0; i < result.cb; ++i)
                {
                    Marshal.WriteByte(result.lpb, i, data[i]);
                }
                return result;
            }

            /// <summary>
            /// Frees the HGlobal block and zeroes both fields through the ref parameter. A second
            /// call on the same value then sees lpb as zero and does nothing.
            /// </summary>
            public static void SBinaryRelease(ref SBinary b)
            {
                if (b.lpb != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(b.lpb);
                    b.lpb = IntPtr.Zero;
                    b.cb = 0;
                }
            }
        }

        /// <summary>
        /// Explicit layout puts every field at offset 0, so they overlay one another like a native
        /// union and the struct is as large as its largest member. The property tag of the
        /// enclosing SPropValue says which field is meaningful.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct _PV
        {
            [FieldOffset(0)]
            public Int16 i;
            [FieldOffset(0)]
            public int l;
            [FieldOffset(0)]
            public uint ul;
            [FieldOffset(0)]
            public float flt;
            [FieldOffset(0)]
            public double dbl;
            [FieldOffset(0)]
            public ushort b;
            [FieldOffset(0)]
            public double at;
            [FieldOffset(0)]
            public IntPtr lpszA;
            [FieldOffset(0)]
            public IntPtr lpszW;
            [FieldOffset(0)]
            public IntPtr lpguid;
            [FieldOffset(0)]
            public ulong li;
            [FieldOffset(0)]
            public NativeMapi.SBinary bin;
        }

        /// <summary>
        /// SizeConst 1 marshals exactly one tag inline after cValues, so a longer native tag array
        /// has to be marshalled by hand.
        /// </summary>
        public struct SPropTagArray
        {
            public uint cValues;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public uint[] Tags;
        }

        /// <summary>
        /// dwAlignPad places Value at offset 8, after the 4-byte tag and 4 bytes of padding, as in
        /// the native property value.
        /// </summary>
        public struct SPropValue
        {
            public uint ulPropTag;
            public uint dwAlignPad;
            public _PV Value;
        }

        public struct AdrParam
        {
            public uint Flags;
            public string Caption;
            public string DestWellsTitle;
            public uint DestFields;
            public string[] DestTitles;
            public IntPtr DestComps;
        }

        /// <summary>
        /// One row for IAddrBook.Address: cValues counts the property values that rgPropVals points
        /// to.
        /// </summary>
        public struct AdrEntry
        {
            public uint ulReserved1;
            public uint cValues;
            public IntPtr rgPropVals;
        }

        #endregion Structs

        /// <summary>
        /// Marshalled to SetEncoding as a 4-byte integer, so each member must keep its assigned
        /// number; writeConverter uses IET_QP.
        /// </summary>
        public enum ENCODINGTYPE
        {
            IET_BINARY = 0,
            IET_BASE64 = 1,
            IET_UUENCODE = 2,
            IET_QP = 3,
            IET_7BIT = 4,
            IET_8BIT = 5,
            IET_INETCSET = 6,
            IET_UNICODE = 7,
            IET_RFC1522 = 8,
            IET_ENCODED = 9,
            IET_CURRENT = 10,
            IET_UNKNOWN = 11,
            IET_BINHEX40 = 12,
            IET_LAST = 13
        }

        /// <summary>
        /// Marshalled to SetSaveFormat as a 4-byte integer; writeConverter chooses SAVE_RFC1521.
        /// </summary>
        public enum MIMESAVETYPE
        {
            SAVE_RFC822 = 0,
            SAVE_RFC1521 = 1
        }

        /// <summary>
        /// Each entry binds to the vtable slot at its position after the IUnknown methods, so the
        /// entries must stay in this order even where no parameters are declared. Only
        /// OpenAddressBook and Logoff carry full signatures.
        /// </summary>
        [ComImport]
        [Guid("00020300-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(false)]
        public interface IMapiSession
        {
            IntPtr GetLastError();
            IntPtr GetMsgStoresTable();
            IntPtr OpenMsgStore();
            int OpenAddressBook(IntPtr zero1, IntPtr zero2, int flags, out IAddrBook addrBook);
            IntPtr OpenProfileSection();
            IntPtr GetStatusTable();
            IntPtr OpenEntry();
            IntPtr CompareEntryIDs();
            IntPtr Advise();
            IntPtr Unadvise();
            IntPtr MessageOptions();
            IntPtr QueryDefaultMessageOpt();
            IntPtr EnumAdrTypes();
            IntPtr QueryIdentity();
            int Logoff(int zero1, int zero2, int zero3);
            IntPtr SetDefaultStore();
            IntPtr AdminServices();
            IntPtr ShowForm();
            IntPtr PrepareForm();
        }

        /// <summary>
        /// Same slot-order rule: the entries up to ResolveName fix the position of Address, the one
        /// method here with a full signature.
        /// </summary>
        [ComImport]
        [Guid("00020309-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(false)]
        public interface IAddrBook
        {
            IntPtr GetLastError();
            IntPtr SaveChanges();
            IntPtr GetProps();
            IntPtr GetPropList();
            IntPtr OpenProperty();
            IntPtr SetProps();
            IntPtr DeleteProps();
            IntPtr CopyTo();
            IntPtr CopyProps();
            IntPtr GetNamesFromIDs();
            IntPtr GetIDsFromNames();
            IntPtr OpenEntry();
            IntPtr CompareEntryIDs();
            IntPtr Advise();
            IntPtr Unadvise();
            IntPtr CreateOneOff();
            IntPtr NewEntry();
            IntPtr ResolveName();
            int Address(IntPtr windowHandle, ref AdrParam adrParms, ref AdrEntry[] adrList);
        }

        /// <summary>
        /// Full signatures in vtable order. Property arrays, tag arrays and problem lists come back
        /// as raw pointers for the caller to marshal.
        /// </summary>
        [ComImport]
        [Guid("00020303-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IMAPIProp
        {
            int GetLastError(
                int hResult,
                uint ulFlags,
                out IntPtr lppMAPIError);

            int SaveChanges(
                uint ulFlags);

            int GetProps(
                 IntPtr lpPropTagArray,
                 uint ulFlags,
                 out uint lpcValues,
                 out IntPtr lppPropArray);

            int GetPropList(
                uint ulFlags,
                out IntPtr lppPropTagArray);

            int OpenProperty(
                uint ulPropTag,
                ref Guid lpiid,
                uint ulInterfaceOptions,
                uint ulFlags,
                out IntPtr lppUnk);

            int SetProps(
                uint cValues,
                IntPtr lpPropArray,
                out IntPtr lppProblems);

            int DeleteProps(
                IntPtr lpPropTagArray,
                out IntPtr lppProblems);

            int CopyTo(
                uint ciidExclude,
                ref Guid rgiidExclude,
                IntPtr lpExcludeProps,
                uint ulUIParam,
                IntPtr lpProgress,
                ref Guid lpInterface,
                IntPtr lpDestObj,
                uint ulFlags,
                out IntPtr lppProblems);

            int CopyProps(
                IntPtr lpIncludeProps,
                uint ulUIParam,
                IntPtr lpProgress,
                ref Guid lpInterface,
                IntPtr lpDestObj,
                uint ulFlags,
                out IntPtr lppProblems);

            int GetNamesFromIDs(
                out IntPtr lppPropTags,
                ref Guid lpPropSetGuid,
                uint ulFlags,
                out uint lpcPropNames,
                out IntPtr lpppPropNames);

            int GetIDsFromNames(
                uint cPropNames,
                ref IntPtr lppPropNames,
                uint ulFlags,
                out IntPtr lppPropTags);
        }

        /// <summary>
        /// Every method uses PreserveSig, so each returns its HRESULT as an int instead of
        /// throwing. The placeholder entries hold slots so that later methods such as
        /// SetTextWrapping and SetSaveFormat stay at their positions.
        /// </summary>
        [ComImport]
        [Guid("4b401570-b77b-11d0-9da5-00c04fd65685")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(false)]
        public interface IConverterSession
        {
            [PreserveSig]
            int SetAdrBook(
                [In, MarshalAs(UnmanagedType.Interface)] IAddrBook addrBook);

            [PreserveSig]
            int SetEncoding(
                [In, MarshalAs(UnmanagedType.I4)] ENCODINGTYPE dispId);

            [PreserveSig]
            int Placeholder1();

            /// <summary>
            /// The reverse direction: reads MIME from pstm and fills pmsg.
            /// </summary>
            [PreserveSig]
            int MIMEToMAPI(
                [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream pstm,
                [Out, MarshalAs(UnmanagedType.Interface)] IMessage pmsg,
                object pszSrcSrv,
                uint ulFlags);
            /// <summary>
            /// Writes pmsg into pstm as MIME using the encoding and save format set beforehand.
            /// writeConverter passes a ManagedIStream wrapped around its output stream.
            /// </summary>
            [PreserveSig]
            int MAPIToMIMEStm(
                [In, MarshalAs(UnmanagedType.Interface)] IMessage pmsg, 
                [Out, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream pstm,
                uint ulFlags);

            [PreserveSig]
            int Placeholder2();

            [PreserveSig]
            int Placeholder3();

            [PreserveSig]
            int Placeholder4();

            [PreserveSig]
            int SetTextWrapping(
                bool fWrapText, 
                uint ulWrapWidth);

            [PreserveSig]
            int SetSaveFormat(
                [In, MarshalAs(UnmanagedType.I4)] MIMESAVETYPE mstSaveFormat);

            [PreserveSig]
            int Placeholder5();
            [PreserveSig]
            int Placeholder6();
        }

        /// <summary>
        /// Identifies a named property: lpguid points to the property set GUID, and ulKind says how
        /// the rest of the name is to be read.
        /// </summary>
        public struct MAPINAMEID
        {
            public IntPtr lpguid;
            public uint ulKind;
            public long lID;
        }
    }
}
