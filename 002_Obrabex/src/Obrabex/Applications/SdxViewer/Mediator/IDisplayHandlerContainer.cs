using System;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Applications.SdxViewer.Mediator
{
    /// <summary>
    /// Provides a storage for potentially concurrent asynchronous information to be coordinated for display out of partially ordered packets of information.
    /// </summary>
    /// <remark>To delay showing a dialog for a message whose order we cannot be sure.</remark>
    internal interface IDisplayHandlerContainer
    {
        /// <summary>
        /// Gets the waiting for messages.
        /// </summary>
        ManualResetEventSlim WaitingForMessages { get; set; }

        /// <summary>
        /// Returns a container whose key is the messageId and whose value is a signal for the message being displayed.
        /// </summary>
        Dictionary<Guid, bool> Container { get; }
    }
}
