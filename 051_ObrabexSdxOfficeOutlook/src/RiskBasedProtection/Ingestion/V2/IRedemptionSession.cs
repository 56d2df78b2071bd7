/*
 * A disposable session that loads an RDOMail from the default store by entry id, optionally with
 * flags.
 */
using System;
using Redemption;
using RDOMail = Redemption.RDOMail;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    public interface IRedemptionSession : IDisposable
    {
        RDOMail GetMessageFromDefaultStoreById(string entryIdMessage);
        RDOMail GetMessageFromDefaultStoreById(string entryIdMessage, object flags);
    }
}
