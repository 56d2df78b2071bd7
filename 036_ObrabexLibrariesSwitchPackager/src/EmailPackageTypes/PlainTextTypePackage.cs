/*
 * Package type that builds a PlainTextEmailPackager for the package's data exchange mechanism and
 * passes it to the completor. The new package id is ignored.
 */
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.PackageProcessor.Internal;
using System;

namespace Obrabex.Libraries.SwitchPackager.EmailPackageTypes
{
    internal sealed class PlainTextTypePackage(IPackagerServices packagerServices, IPackageProcessCompletor packageProcessCompletor) : IEmailPackageType
    {
        private readonly IPackagerServices _packagerServices = packagerServices;
        private readonly IPackageProcessCompletor _packageProcessCompletor = packageProcessCompletor;

        public void Create(Guid newPackageId, IPackageInfo packageInfo) => RegisterPackage(packageInfo);

        private void RegisterPackage(IPackageInfo packageInfo)
        {
            var plainTextPackager = new PlainTextEmailPackager(_packagerServices, packageInfo.DataExchangeMechanism);

            _packageProcessCompletor.Process(plainTextPackager, packageInfo);
        }
    }
}
