/*
 * Builds an IngestedClassification from a classification id and whether the mail is a reply.
 */
using Obrabex.Libraries.Ingestion.Models;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal interface IMailClassificationFactory
    {
        IngestedClassification Create(string classificationId, bool isReply);
    }
}
