/*
 * Opens a Redemption RDO session on the MAPI session Outlook already holds, so messages can be
 * fetched by entry id without a separate logon. Dispose logs the session off.
 */
using System;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Redemption;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Redemption session logged on to Outlook's MAPI session; Dispose logs it off.
    /// </summary>
    internal sealed class RedemptionSession : IRedemptionSession
    {
        private readonly RDOSession _session;

        private RedemptionSession()
        {
            _session = RedemptionLoader.new_RDOSession();
            // Sharing Outlook's MAPI object, rather than logging on, puts this session on
            // Outlook's current profile.
            _session.MAPIOBJECT = Globals.SwitchAddin.GetMapiObject();
        }

        public static IRedemptionSession CreateSession() => new RedemptionSession();

        public RDOMail GetMessageFromDefaultStoreById(string entryIdMessage) => _session.GetMessageFromID(entryIdMessage);

        public RDOMail GetMessageFromDefaultStoreById(string entryIdMessage, object flags) => _session.GetMessageFromID(entryIdMessage, null, flags);

        public void Dispose()
        {
            try
            {
                _session.Logoff();
            }
            catch (Exception e)
            {
                // A logoff failure is traced and not thrown, so Dispose does not fail because of
                // it.
                Globals.SwitchAddin.Trace(AddinEventIds.RedemptionSessionLogOffFailed, e.Message);
            }
        }
    }
}
