/*
 * Holds shared display-handling state: a settable ManualResetEventSlim to wait on, a get-only
 * dictionary from Guid to bool, and a settable ISdxItemWrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    internal interface IDisplayHandlerContainer
    {
        ManualResetEventSlim WaitingForMessages { get; set; }
        Dictionary<Guid, bool> Container { get; }
        ISdxItemWrapper Wrapper { get; set; }
    }
}
