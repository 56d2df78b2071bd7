/*
 * Shared state for large-file downloads: download processes keyed by Guid, and an event that
 * starts unsignaled for waiters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    internal sealed class LftDownloadContainer : ILftDownloadContainer
    {
        public ManualResetEventSlim WaitingForMessages { get; set; } = new ManualResetEventSlim(false);
        public Dictionary<Guid, ILftDownloadProcess> Container { get; } = new Dictionary<Guid, ILftDownloadProcess>();
    }
}
