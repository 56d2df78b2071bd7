using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.Policies.Models;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    /// <summary>
    /// A synchronised policy may carry other ingestion settings (or, after sign-in, the first
    /// ones), so the add-in reads them again and restarts ingestion when they changed.
    /// </summary>
    internal sealed class StartIngestionWhenPolicySynchronisedEventHandler : INotificationHandler<PolicySynchronisedEvent>
    {
        public Task Handle(PolicySynchronisedEvent notification, CancellationToken cancellationToken)
        {
            Globals.SwitchAddin.StartIngestion();
            return Task.CompletedTask;
        }
    }
}
