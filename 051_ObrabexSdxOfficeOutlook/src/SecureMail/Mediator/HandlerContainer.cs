/*
 * Shared state for DLP handling: an event that starts unsignaled for waiters and, for each
 * correlation Guid, the start message, its DEM result and the active DEM details.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    internal sealed class HandlerContainer : IHandlerContainer
    {
        public ManualResetEventSlim WaitingForMessages { get; set; } = new ManualResetEventSlim();

        public Dictionary<Guid, HandlerInformation<DlpStartMessage, DemInfo, ActiveDEMInfo>> Container { get; } = new Dictionary<Guid, HandlerInformation<DlpStartMessage, DemInfo, ActiveDEMInfo>>();
    }

    /// <summary>
    /// Plain holder pairing a request's input with its result and extra data; every property is
    /// settable.
    /// </summary>
    public class HandlerInformation<T1, T2, T3>
    {
        public T1 Input { get; set; }
        public T2 Result { get; set; }
        public T3 AdditionalInformation { get; set; }
    }
}
