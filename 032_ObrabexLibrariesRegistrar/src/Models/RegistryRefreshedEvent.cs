/*
 * MediatR notification carrying one timestamp, stored at construction exactly as given, whatever
 * its DateTime kind.
 */
using MediatR;
using System;

namespace Obrabex.Libraries.Registrar.Models
{
    public sealed class RegistryRefreshedEvent : INotification
    {
        public DateTime TimeStampUtc { get; }

        public RegistryRefreshedEvent(DateTime timeStampUtc)
        {
            TimeStampUtc = timeStampUtc;
        }
    }
}
