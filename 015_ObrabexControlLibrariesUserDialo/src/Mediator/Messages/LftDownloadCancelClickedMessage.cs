/*
 * A notification carrying only a correlation id, set by the sender.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class LftDownloadCancelClickedMessage: INotification
    {
        public Guid CorrelationId { get; set; }
    }
}
