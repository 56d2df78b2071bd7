/*
 * Base for DLP messages, requiring each to supply a correlation id.
 */
using System;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp
{
    internal abstract class DlpMessage
    {
        public abstract Guid CorrelationId { get; }
    }
}
