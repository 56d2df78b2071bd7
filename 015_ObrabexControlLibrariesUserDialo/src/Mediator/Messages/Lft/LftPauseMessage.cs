/*
 * A notification holding just a correlation id, which the sender sets directly.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft
{
    public sealed class LftPauseMessage : INotification
    {
        public Guid CorrelationId { get; set; }
    }
}
