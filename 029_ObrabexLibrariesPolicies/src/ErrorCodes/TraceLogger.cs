/*
 * Binds the policy trace event codes to a single trace source name, for use by the shared logging
 * base.
 */
namespace Obrabex.Libraries.Policies.ErrorCodes
{
    using Obrabex.Libraries.Diagnostics.Contracts;
    using System;

    public sealed class TraceLogger : DoLogging
    {
        public override Type OfType { get; } = typeof(TraceEventCodes);

        public override string SourceName { get; } = "Obrabex.Libraries.Policies";
    }
}
