/*
 * Contract for building a package from a creation plan, a header preparer, package information and
 * an id.
 */
using Obrabex.Libraries.SwitchPackager.Preparation;
using Obrabex.Sdx.PackageProcessor;
using System;

namespace Obrabex.Libraries.SwitchPackager.Creators
{
    public interface ISwitchPackageCreator
    {
        void RegisterPackage(IPackageInfoCreationPlan packageInfoCreationPlan, IEmailTypeHeaderPreparer preparer, IPackageInfo packageInfo, Guid packageId);
    }
}
