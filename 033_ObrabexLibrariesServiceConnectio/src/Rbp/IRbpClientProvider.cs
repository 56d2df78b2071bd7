/*
 * Returns an RBP client or, when none can be provided, an exception.
 */
using Optional;
using System;

namespace Obrabex.Libraries.ServiceConnections.Rbp
{
    internal interface IRbpClientProvider
    {
        Option<IRbpServiceClient, Exception> ProvideRbpClient();
    }
}
