/*
 * Serializes an Outlook item into a caller-supplied stream, choosing the path by the session's
 * Exchange connection mode. In online mode the item is reopened by entry ID through a Redemption
 * session that shares Outlook's MAPI object. It is saved as an MSG file to a temporary path and
 * copied into the stream. In any other mode the item's MAPI interface goes to the MAPI
 * IConverterSession, which writes MIME straight into the stream. Both paths return true on
 * success, and trace the failure and return false otherwise.
 */
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Obrabex.Sdx.Office.Outlook.Internal.Mapi
{
    internal static class MapiToMimeStm
    {
        public static bool Write(ISdxItemWrapper itemWrapper, System.IO.Stream output)
        {
            // Traces the connection mode that the next check uses to pick the path.
            Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.MapiToMimeStmStart1, Globals.SwitchAddin.Application.Session.ExchangeConnectionMode);
            if (Globals.SwitchAddin.Application.Session.ExchangeConnectionMode == Microsoft.Office.Interop.Outlook.OlExchangeConnectionMode.olOnline)
            {
                return writeRedemption(itemWrapper, output);
          }
            return writeConverter(itemWrapper.MapiInterface, output);

        }

        /// <summary>
        /// The whole conversion sits between MAPIInitialize and MAPIUninitialize. The finally block
        /// also releases the converter and the passed MAPI object, so the caller's reference is
        /// given up whether or not conversion succeeds.
        /// </summary>
        private static bool writeConverter(object mapi, System.IO.Stream stream)
        {
            var retVal = NativeMapi.MAPIInitialize(IntPtr.Zero);
            if (retVal == 0)
            {
                NativeMapi.IConverterSession converter=null;
                try
                {
                    converter = (NativeMapi.IConverterSession)Activator.CreateInstance(Type.GetTypeFromCLSID(NativeMapi.CLSID_IConverterSession));
                    // The encoding and save format must be set before MAPIToMIMEStm, which uses
                    // them.
                    converter.SetEncoding(NativeMapi.ENCODINGTYPE.IET_QP);
                    converter.SetSaveFormat(NativeMapi.MIMESAVETYPE.SAVE_RFC1521);
                    var msg = (NativeMapi.IMessage)mapi;
                    var managedStream = new ManagedIStream(stream);
                    Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.MapiToMimeWriteStmStart);
                    retVal = converter.MAPIToMIMEStm(msg, managedStream, 2);
                    if (retVal !=0)
                    {
                        // GetExceptionForHR returns null for a success or positive HRESULT, hence
                        // the null-conditional. For example, a retVal of 1 traces no message, and
                        // the method still returns false.
                        var ex = Marshal.GetExceptionForHR(retVal);
                        Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.MapiToMimeStmFailed, retVal,ex?.Message);
                    }
                    return retVal == 0;
                }
                finally
                {
                    if (converter != null)
                    {
                        Marshal.FinalReleaseComObject(converter);
                    }
                    NativeMapi.MAPIUninitialize();
                    Marshal.ReleaseComObject(mapi);
                    Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.MapiToMimeStmComplete);
                }
            }
            else
            {
                Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.MAPIInitializeFail, retVal);
                // Failed to initialise MAPI.
                return false;
            }
        }

        private static bool writeRedemption(ISdxItemWrapper itemWrapper, System.IO.Stream output)
        {
            try
            {
                // Disposing the WithComCleanup wrapper at the end of the using block releases the
                // session's COM object.
                using (var session = RedemptionLoader.new_RDOSession().WithComCleanup())
                {
                    // Shares Outlook's own MAPI session, so GetMessageFromID can open the item by
                    // entry ID without a separate logon.
                    session.Resource.MAPIOBJECT = Globals.SwitchAddin.GetMapiObject();
                    var mail = session.Resource.GetMessageFromID(itemWrapper.EntryId);
                    // GetTempFileName creates an empty file with a unique name, which SaveAs then
                    // overwrites.
                    var tempName = System.IO.Path.GetTempFileName();
                    mail.SaveAs(tempName, Redemption.rdoSaveAsType.olRDOMSG);
                    using (var tempStream = System.IO.File.OpenRead(tempName))
                    {
                        tempStream.CopyTo(output);
                    }
                    System.IO.File.Delete(tempName);
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as an item that cannot be opened or a file error, is traced
                // with -1 as the result code and reported as false.
                Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.MapiToMimeStmFailed, -1, e);
            }
            return false;
        }
    }
}
