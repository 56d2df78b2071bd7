using Obrabex.Libraries.SwitchPackager.Preparation;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SwitchPackager.EmailPackageTypes
{
    /// <summary>
    /// Email Type Package Factory
    /// </summary>
    public interface IEmailTypePackageFactory
    {
        /// <summary>
        /// Creates the packager.
        /// </summary>
        /// <param name="preparer">The preparer.</param>
        /// <param name="selectedMechanismType">Type of the selected mechanism.</param>
        /// <returns></returns>
        IEmailPackageType CreatePackager(IEmailTypeHeaderPreparer preparer, DEMType selectedMechanismType);
    }
}
