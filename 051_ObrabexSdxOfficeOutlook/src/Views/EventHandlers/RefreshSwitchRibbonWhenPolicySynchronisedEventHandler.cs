/*
 * Refreshes the add-in's switch ribbon whenever a PolicySynchronisedEvent notification is
 * published through MediatR. The refresh runs synchronously inside Handle, which ignores the event
 * data and the cancellation token and returns a completed task.
 */
using Obrabex.Libraries.Policies.Models;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Office.Outlook.Views.EventHandlers
{
    internal sealed class RefreshSwitchRibbonWhenPolicySynchronisedEventHandler : INotificationHandler<PolicySynchronisedEvent>
    {
        private readonly ISwitchAddin _switchAddin;

        public RefreshSwitchRibbonWhenPolicySynchronisedEventHandler(ISwitchAddin switchAddin)
        {
            _switchAddin = switchAddin;
        }

        public Task Handle(PolicySynchronisedEvent notification, CancellationToken cancellationToken)
        {
            _switchAddin.RefreshSwitchRibbon();
            return Task.CompletedTask;
        }
    }
}
