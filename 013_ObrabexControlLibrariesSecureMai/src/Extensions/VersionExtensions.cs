using System;

namespace Obrabex.ControlLibraries.SecureMail.Extensions
{
    public static class VersionExtensions
    {
        /// <summary>
        /// The version as the product shows it: Major.Minor(two digits).Build.Revision, e.g. 24.03.112.7.
        /// </summary>
        public static string ToModernDateFormat(this Version version)
        {
            return $"{version.Major}.{version.Minor:00}.{version.Build}.{version.Revision}";
        }
    }
}
