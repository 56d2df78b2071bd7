/*
 * A bool request that adds optional UTC bounds, both null unless assigned; creation is internal.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class MessageRestrictionsMessage: DialogMessage, IRequest<bool>
    {
        internal MessageRestrictionsMessage() { }

        public DateTime? NotBeforeUtc { get; set; }
        public DateTime? NotAfterUtc { get; set; }
    }
}
