/*
 * A notification with a single settable correlation id and no other data.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft
{
    public sealed class LftResumeMessage : INotification
    {
        public Guid CorrelationId { get; set; }
    }
}
