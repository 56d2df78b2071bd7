using System;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Libraries.SwitchPackager.SwitchPackages
{
    /// <summary>
    /// Package Info Factory Interface
    /// </summary>
    public interface IPackageInfoFactory
    {
        /// <summary>
        /// Creates the specified new package identifier.
        /// </summary>
        /// <param name="newPackageId">The new package identifier.</param>
        /// <param name="creationPlan">The creation plan.</param>
        /// <returns>PacakgeInfo.</returns>
        IPackageInfo Create(Guid newPackageId, IPackageInfoCreationPlan creationPlan);
    }
}
