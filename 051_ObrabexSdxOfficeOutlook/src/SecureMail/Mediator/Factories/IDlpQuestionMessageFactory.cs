/*
 * Declares a single factory method that turns an ActiveDEMInfo and a correlation Guid into a
 * DlpQuestionMessage.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories
{
    internal interface IDlpQuestionMessageFactory
    {
        DlpQuestionMessage Create(ActiveDEMInfo activeDemInfo, Guid correlationId);
    }
}
