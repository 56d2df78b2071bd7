/*
 * Package type for the SwitchPrivate mechanism. It sets the container file path before packaging.
 * For a media label "A1" the file is "Email-A1.switch" inside the temp folder for that package id.
 * It then asks the preparer to write the email body header into a memory stream and stores those
 * bytes as "MessageBody.eml" in the container root. Only after that is a FilePackager handed to
 * the completor, so the container file and body file are in place before processing starts.
 */
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Preparation;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.PackageProcessor.Internal;
using System;
using System.IO;

namespace Obrabex.Libraries.SwitchPackager.EmailPackageTypes
{
    internal class EmailBodyTypePackage(IEmailTypeHeaderPreparer preparer, IPackagerServices packagerServices, IPackageProcessCompletor packageProcessCompletor,
        ITempPathGenerator tempPathGenerator) : IEmailPackageType
    {
        private readonly IEmailTypeHeaderPreparer _preparer = preparer;
        private readonly IPackagerServices _packagerServices = packagerServices;
        private readonly IPackageProcessCompletor _packageProcessCompletor = packageProcessCompletor;
        private readonly ITempPathGenerator _tempPathGenerator = tempPathGenerator;

        public void Create(Guid newPackageId, IPackageInfo packageInfo)
        {
            var containerFileName = "Email-" + packageInfo.Container.MediaLabel + ".switch";
            packageInfo.ContainerFile = Path.Combine(_tempPathGenerator.ForPackage(newPackageId), containerFileName);
            var emailBodyHeader = new MemoryStream();
            // The stream is passed by ref, so the preparer may replace it. Length and ToArray
            // below read whichever stream it leaves in the variable.
            _preparer.PrepareEmailBodyHeader(ref emailBodyHeader);
            var emailBodyMessage = packageInfo.Container.Root.CreateFile("MessageBody.eml", false);
            // The uncompressed length is taken from the header length so it matches the bytes
            // added on the next line.
            emailBodyMessage.LengthUncompressed = emailBodyHeader.Length;
            emailBodyMessage.AddStream(null, emailBodyHeader.ToArray(), packageInfo.Container.DefaultContentsAlgorithm);
            emailBodyHeader.Close();
            emailBodyHeader.Dispose();
            RegisterPackage(packageInfo);
        }

       private void RegisterPackage(IPackageInfo packageInfo)
        {
            var filePackager = new FilePackager(_packagerServices, packageInfo.DataExchangeMechanism);
            _packageProcessCompletor.Process(filePackager, packageInfo);
        }
    }
}
