/*
 * A notification whose only content is a settable correlation id, which defaults to Guid.Empty.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft
{
    public sealed class LftDownloadInBackgroundMessage : INotification
    {
        public Guid CorrelationId { get; set; }
    }
}
