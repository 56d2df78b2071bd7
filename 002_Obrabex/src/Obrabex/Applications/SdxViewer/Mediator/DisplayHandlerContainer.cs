/*
 * Shared state between the dialog coordinator and its response receivers: the completion event and
 * the confirmed flags keyed by correlation id.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Applications.SdxViewer.Mediator
{
    internal sealed class DisplayHandlerContainer : IDisplayHandlerContainer
    {
        public ManualResetEventSlim WaitingForMessages { get; set; } = new ManualResetEventSlim(false);

        public Dictionary<Guid, bool> Container { get; } = new Dictionary<Guid, bool>();
    }
}
