/*
 * Gives code a typed handle for calling Activate on an Outlook inspector through IDispatch,
 * matched to the COM type by its GUID.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Embedded COM type (Outlook's _Inspector); only Activate is declared.</summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063005-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Inspector
    {
        /// <summary>
        /// The call is dispatched by this id rather than by the method name, so it must equal the
        /// id Outlook gives Activate.
        /// </summary>
        [DispId(8467)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Activate();
    }
}
