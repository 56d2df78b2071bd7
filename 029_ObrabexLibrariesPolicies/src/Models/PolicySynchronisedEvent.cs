/*
 * MediatR notification published after a successful sync, carrying the server timestamp of the
 * applied update.
 */
namespace Obrabex.Libraries.Policies.Models
{
    using MediatR;
    using System;

    public class PolicySynchronisedEvent : INotification
    {
        public PolicySynchronisedEvent(DateTime timeStampUtc)
        {
            TimeStampUtc = timeStampUtc;
        }

        public DateTime TimeStampUtc { get; }
    }
}
