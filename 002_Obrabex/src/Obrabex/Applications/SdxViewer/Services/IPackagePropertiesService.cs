using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Applications.SdxViewer.Services
{
    /// <summary>
    /// Gets the <see cref="PackagePropertiesModel" /> for update operation.
    /// </summary>
    internal interface IPackagePropertiesService
    {
        /// <summary>
        /// Returns <see cref="PackagePropertiesModel" />
        /// </summary>
        /// <param name="packageId"><see cref="PackagePropertiesModel" /></param>
        /// <param name="classificationPolicy">The Classification policy</param>
        /// <returns><see cref="PackagePropertiesModel" /></returns>
        PackagePropertiesModel PackageProperties(MediaId packageId, ClassificationPolicy classificationPolicy);

        /// <summary>
        /// Updates the package properties
        /// </summary>
        /// <param name="mediaId"><see cref="MediaId" /></param>
        /// <param name="classificationPolicy">The Classification policy</param>
        /// <param name="packagePropertiesModel"><see cref="PackagePropertiesModel" /></param>
        void UpdatePackageProperties(MediaId mediaId, ClassificationPolicy classificationPolicy, PackagePropertiesModel packagePropertiesModel);
    }
}
