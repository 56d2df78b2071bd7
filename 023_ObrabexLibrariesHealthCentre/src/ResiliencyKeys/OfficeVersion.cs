/*
 * A closed set of Office versions, named as they appear in registry paths. The private constructor
 * means only the three static instances exist, and FromOutlookVersion returns one of them or a
 * fault.
 */
using System;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Faults;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys
{
    /// <summary>
    /// Office version as named in registry paths, e.g. "16.0".
    /// </summary>
    public sealed class OfficeVersion
    {
        /// <summary>
        /// Each Name is the registry path segment, not the product name.
        /// </summary>
        public static readonly OfficeVersion Office2010 = new OfficeVersion("14.0");
        public static readonly OfficeVersion Office2013 = new OfficeVersion("15.0");
        public static readonly OfficeVersion Office2016 = new OfficeVersion("16.0");

        private OfficeVersion(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Maps Outlook's major version (14, 15 or 16) to its Office version; any other gives UnexpectedOutlookVersionFault.
        /// </summary>
        public static Result<OfficeVersion> FromOutlookVersion(Version outlookVersion)
        {
            // Only Major is checked, so 16.0.4266 maps to "16.0". A null version yields null here
            // and falls through to default, and the fault then carries the null.
            switch (outlookVersion?.Major)
            {
                case 14:
                    return Office2010;
                case 15:
                    return Office2013;
                case 16:
                    return Office2016;
                default:
                    return new UnexpectedOutlookVersionFault(FaultSource.Create(), outlookVersion);
            }
        }

        /// <summary>
        /// Returns Name alone, so putting an instance into a path gives, for example, "16.0".
        /// </summary>
        public override string ToString() => Name;
    }
}
