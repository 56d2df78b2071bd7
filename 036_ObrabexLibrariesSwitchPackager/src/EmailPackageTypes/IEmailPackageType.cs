using System;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Libraries.SwitchPackager.EmailPackageTypes
{
    /// <summary>
    /// Email Package Type
    /// </summary>
    public interface IEmailPackageType
    {
        /// <summary>
        /// Creates the specified new package identifier.
        /// </summary>
        /// <param name="newPackageId">The new package identifier.</param>
        /// <param name="packageInfo">The package information.</param>
        void Create(Guid newPackageId, IPackageInfo packageInfo);
    }
}
