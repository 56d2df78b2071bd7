using Obrabex.Libraries.ServiceConnections.Interactions;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    /// <summary>An ingestion request and whether its callbacks reported success.</summary>
    internal sealed class IngestionRequestResult
    {
        public RbpInteractionIngestionRequest Request { get; set; }

        public bool Succeeded { get; set; }
    }
}
