/*
 * MediatR request with a bool response that reports a finished DLP run, carrying its correlation
 * id and DEM result.
 */
using System;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp
{
    internal sealed class DlpCompletedMessage : DlpMessage, IRequest<bool>
    {
        public override Guid CorrelationId { get; }
        public DemInfo DemInfo { get; }

        public DlpCompletedMessage(Guid correlationId, DemInfo demInfo)
        {
            CorrelationId = correlationId;
            DemInfo = demInfo;
        }
    }
}
