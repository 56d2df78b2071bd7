/*
 * Declares the OLE IPictureDisp dispatch interface; TypeIdentifier with ComImport and the Guid
 * marks it as an equivalent type, matched by the runtime to other declarations carrying that GUID.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace stdole
{
    [Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    [DefaultMember("Handle")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [ComImport]
    public interface IPictureDisp
    {
        /// <summary>
        /// DispId 0 with DefaultMember makes Handle the default property, read-only.
        /// </summary>
        [DispId(0)]
        int Handle
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(2)]
        int hPal
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(3)]
        short Type
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
