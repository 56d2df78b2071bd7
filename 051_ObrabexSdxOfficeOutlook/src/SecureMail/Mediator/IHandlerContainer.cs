/*
 * Exposes a settable ManualResetEventSlim and a get-only dictionary from Guid to
 * HandlerInformation over DlpStartMessage, DemInfo and ActiveDEMInfo. Callers can edit the
 * dictionary's entries but cannot replace the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    internal interface IHandlerContainer
    {
        ManualResetEventSlim WaitingForMessages { get; set; }
        Dictionary<Guid, HandlerInformation<DlpStartMessage, DemInfo, ActiveDEMInfo>> Container { get; }
    }
}
