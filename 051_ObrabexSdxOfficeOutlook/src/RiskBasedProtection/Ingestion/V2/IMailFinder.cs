/*
 * Processes a folder from a root through a Redemption session, appending mails that match the
 * query between two dates to the caller's list, honouring cancellation; also reads ingestion
 * properties from a MailItem.
 */
using Obrabex.Libraries.Ingestion.Models;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal interface IMailFinder
    {
        void ProcessFolder(IRedemptionSession session, MAPIFolder root, List<IngestedMail> ingestMails, string query, DateTime startDate, DateTime endDate, CancellationToken cancellationToken);
        IngestionMailItemProperties GetIngestionMailItemProperties(MailItem mailItem);
    }
}
