/*
 * Shared state for display handling: the item being shown, an event that starts unsignaled for
 * waiters, and a boolean flag per Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    internal sealed class DisplayHandlerContainer : IDisplayHandlerContainer
    {
        public ISdxItemWrapper Wrapper { get; set; }
        public ManualResetEventSlim WaitingForMessages { get; set; } = new ManualResetEventSlim();
        public Dictionary<Guid, bool> Container { get; } = new Dictionary<Guid, bool>();
    }
}
