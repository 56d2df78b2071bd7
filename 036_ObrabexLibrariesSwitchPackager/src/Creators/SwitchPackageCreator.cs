/*
 * Builds a package by reading the selected mechanism from the plan's DLP response. The factory
 * chooses a package type from that mechanism's Type, and Create is run with the id and package
 * information. Any exception, including a null plan or response, is rethrown wrapped in
 * SwitchPackageCreatorException. A mechanism type the factory does not match produces a package
 * type that does nothing, so no error is raised.
 */
using Obrabex.Libraries.SwitchPackager.EmailPackageTypes;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Preparation;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;
using System;

namespace Obrabex.Libraries.SwitchPackager.Creators
{
    public class SwitchPackageCreator(IEmailTypePackageFactory emailTypeFactory) : ISwitchPackageCreator
    {
        private readonly IEmailTypePackageFactory _emailTypeFactory = emailTypeFactory;

        public void RegisterPackage(IPackageInfoCreationPlan packageInfoCreationPlan, IEmailTypeHeaderPreparer preparer, IPackageInfo packageInfo, Guid packageId)
        {
            try
            {
                var selectedMechanism = packageInfoCreationPlan.DlpResponse.SelectedMechanism;
                _emailTypeFactory.CreatePackager(preparer, selectedMechanism.Type).Create(packageId, packageInfo);
            }
            catch (System.Exception unexpected)
            {
                throw new SwitchPackageCreatorException("unexpected error creating package", unexpected);
            }
        }
    }
}
