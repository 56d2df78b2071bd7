/*
 * DLP processing returns an Option holding either a DlpProcessingResult or an Exception.
 */
using Optional;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal interface IDlpMessageCoordinator
    {
        Option<DlpProcessingResult, Exception> DoDlpProcessing(DlpProcessingParameters dlpProcessingParameters);
    }
}
