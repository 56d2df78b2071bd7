/*
 * Binds the DoLogging base to the TraceCodes type and the source name
 * Obrabex.Libraries.MachineEnvironments.
 */
using System;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Contracts;

namespace Obrabex.Libraries.MachineEnvironments.ErrorCodes
{
    public sealed class TraceLogger : DoLogging
    {
        public override Type OfType { get; } = typeof(TraceCodes);
        public override string SourceName { get; } = "Obrabex.Libraries.MachineEnvironments";
    }
}
