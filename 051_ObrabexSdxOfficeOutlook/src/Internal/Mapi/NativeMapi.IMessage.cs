using System.Runtime.InteropServices;

namespace Obrabex.Sdx.Office.Outlook.Internal.Mapi
{
    internal sealed partial class NativeMapi
    {
        /// <summary>MAPI message; only handed on to the converter session, so no slots are declared.</summary>
        [ComImport]
        [Guid("00020307-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMessage
        {
        }
    }
}
