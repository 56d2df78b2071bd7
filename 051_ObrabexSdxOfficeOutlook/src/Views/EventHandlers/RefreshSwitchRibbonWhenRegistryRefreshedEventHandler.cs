/*
 * Refreshes the add-in's switch ribbon whenever a RegistryRefreshedEvent notification is published
 * through MediatR. The refresh runs synchronously inside Handle, which ignores the event data and
 * the cancellation token and returns a completed task.
 */
using Obrabex.Libraries.Registrar.Models;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Office.Outlook.Views.EventHandlers
{
    internal sealed class RefreshSwitchRibbonWhenRegistryRefreshedEventHandler : INotificationHandler<RegistryRefreshedEvent>
    {
        private readonly ISwitchAddin _switchAddin;

        public RefreshSwitchRibbonWhenRegistryRefreshedEventHandler(ISwitchAddin switchAddin)
        {
            _switchAddin = switchAddin;      
        }

        public Task Handle(RegistryRefreshedEvent notification, CancellationToken cancellationToken)
        {
            _switchAddin.RefreshSwitchRibbon();
            return Task.CompletedTask;
        }
    }
}
