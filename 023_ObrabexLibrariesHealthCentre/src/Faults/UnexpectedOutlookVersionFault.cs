/*
 * Fault for an Outlook version that is not expected; it has no inner fault and keeps the version
 * for callers to inspect.
 */
using System;
using Obrabex.Libraries.Core;

namespace Obrabex.Libraries.HealthCentre.Faults
{
    public sealed class UnexpectedOutlookVersionFault : Fault
    {
        public UnexpectedOutlookVersionFault(FaultSource source, Version outlookVersion)
            : base(
                3759144961,
                $"Unexpected outlook version=[{outlookVersion}].",
                source)
        {
            OutlookVersion = outlookVersion;
        }

        public Version OutlookVersion { get; }
    }
}
