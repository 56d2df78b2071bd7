/*
 * Maps a DEM type to the package type that handles it. SwitchPrivate gives EmailBodyTypePackage,
 * the only one that uses the header preparer and the temp path generator. PlainText gives
 * PlainTextTypePackage and AttachmentOverEmail gives EmailAttachmentPackage. Every other value
 * falls through to NoPackageHereType, whose Create does nothing. An unsupported mechanism is
 * therefore silently skipped rather than raising an error.
 */
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Preparation;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Libraries.SwitchPackager.EmailPackageTypes
{
    internal class EmailTypePackageFactory(IPackagerServices packagerServices, IPackageProcessCompletor packageProcessCompletor, ITempPathGenerator tempPathGenerator) : IEmailTypePackageFactory
    {
        private readonly IPackagerServices _packagerServices = packagerServices;
        private readonly IPackageProcessCompletor _packageProcessCompletor = packageProcessCompletor;
        private readonly ITempPathGenerator _tempPathGenerator = tempPathGenerator;

        public IEmailPackageType CreatePackager(IEmailTypeHeaderPreparer preparer, DEMType selectedMechanismType)
        {
            if (selectedMechanismType == DEMType.SwitchPrivate)
                return new EmailBodyTypePackage(preparer, _packagerServices, _packageProcessCompletor, _tempPathGenerator);

            if (selectedMechanismType == DEMType.PlainText)
                return new PlainTextTypePackage(_packagerServices, _packageProcessCompletor);

            if (selectedMechanismType == DEMType.AttachmentOverEmail)
                return new EmailAttachmentPackage(_packagerServices, _packageProcessCompletor);

            return new NoPackageHereType();
        }
    }
}
