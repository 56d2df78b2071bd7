/*
 * A notification carrying only a settable correlation id, with no dialog fields.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft
{
    public sealed class LftCancelMessage : INotification
    {
        public Guid CorrelationId { get; set; }
    }
}
