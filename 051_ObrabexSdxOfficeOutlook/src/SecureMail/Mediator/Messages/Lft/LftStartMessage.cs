/*
 * MediatR notification, so every registered handler receives it, carrying a correlation id and the
 * files to download; the sequence is stored as passed.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Lft
{
    internal sealed class LftStartMessage : INotification
    {
        public Guid CorrelationId { get; }
        public IEnumerable<LftDownloadInfo> Files { get; }

        public LftStartMessage(Guid correlationId, IEnumerable<LftDownloadInfo> files)
        {
            CorrelationId = correlationId;
            Files = files;
        }
    }
}
