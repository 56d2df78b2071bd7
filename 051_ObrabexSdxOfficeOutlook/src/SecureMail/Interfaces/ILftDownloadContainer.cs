/*
 * Holds download processes keyed by Guid and a settable event for waiting on messages.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces
{
    internal interface ILftDownloadContainer
    {
        ManualResetEventSlim WaitingForMessages { get; set; }
        Dictionary<Guid, ILftDownloadProcess> Container { get; }
    }
}
