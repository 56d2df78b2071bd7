/*
 * Tells the logging base class to use TraceCodes under the SessionManagement source name.
 */
namespace Obrabex.Libraries.SessionManagement.ErrorCodes
{
    using System;
    using Libraries.Diagnostics.Contracts;

    public sealed class TraceLogger : DoLogging
    {
        public override Type OfType { get; } = typeof(TraceCodes);

        public override string SourceName { get; } = "Obrabex.Libraries.SessionManagement";
    }
}
