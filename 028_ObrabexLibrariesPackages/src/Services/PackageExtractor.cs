/*
 * Front end that opens a package and, when access is granted, builds the decrypted package from
 * the stream, DEM policy and UPN. Any exception from the open step is caught and recorded as an
 * unsuccessful access result, so callers get a PackageResult instead of an exception from that
 * step.
 */
using Obrabex.Libraries.Packages.Builders;
using Obrabex.Libraries.Packages.ExceptionWrappers;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
namespace Obrabex.Libraries.Packages.Services
{
    public class PackageExtractor : IPackageExtractor
    {
        private readonly IPackageDecrypter _decrypter;
        private readonly IExceptionWrapperFactory _exceptionWrapperFactory;
        public PackageExtractor(IPackageDecrypter decrypter, IExceptionWrapperFactory exceptionWrapperFactory)
        {
            _decrypter = decrypter;
            _exceptionWrapperFactory = exceptionWrapperFactory;
        }
        public PackageResult MessageInformation(Stream dataStream, DEMPolicy demPolicy, string upn)
        {
            // Starts from an empty result so the catch block has an object to attach the failure
            // to.
            var open = new OpenPackageResult();
            try
            {
                open = _decrypter.OpenContainer(dataStream);
            }
            catch (Exception ex)
            {
                open.ValidateAccessRequestResult = ValidateAccessRequestFactory
                    .CreateFromException(new GenericExceptionWrapper(ex))
                    .FromReason(open)
                    .Build();
            }

            return DecryptedPackageResult(open, dataStream, demPolicy, upn);
        }

        public PackageResult MessageInformation(Stream dataStream, DEMPolicy demPolicy, string upn, OpenPackageResult openPackageResult)
        {
            // On an exception, the result returned is this fresh one, not the caller's
            // openPackageResult, so details already on that object are not carried into the
            // PackageResult.
            var open = new OpenPackageResult();
            try
            {
                open = _decrypter.OpenContainer(dataStream, openPackageResult);
            }
            catch (Exception ex)
            {
                open.ValidateAccessRequestResult = ValidateAccessRequestFactory
                    .CreateFromException(new GenericExceptionWrapper(ex))
                    .FromReason(open)
                    .Build();
            }

            return DecryptedPackageResult(open, dataStream, demPolicy, upn);
        }

        /// <summary>
        /// A refused attempt returns only the open result, with DecryptedPackage null; otherwise
        /// the builder combines the context, stream, policy and UPN.
        /// </summary>
        private PackageResult DecryptedPackageResult(OpenPackageResult context, Stream dataStream, DEMPolicy demPolicy, string upn)
        {
            if (!context.ValidateAccessRequestResult.Successful)
            {
                return new PackageResult
                {
                    OpenPackageResult = context,
                };
            }

            var package = DecryptedPackageBuilder
                .Create()
                .FromContext(context)
                .FromDataStream(dataStream)
                .FromDemPolicy(demPolicy)
                .FromUpn(upn)
                .BuildPackage();

            return new PackageResult
            {
                DecryptedPackage = package,
                OpenPackageResult = context,
            };

        }
    }
}
