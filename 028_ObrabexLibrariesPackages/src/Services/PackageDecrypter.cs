/*
 * Opens an encrypted package in two stages. First it reads the unencrypted header for the media id
 * and offline information. Then it obtains media access info, either online from the provider or
 * offline with a password. Known access failures become unsuccessful ValidateAccessRequestResult
 * values through the factory, and only on success is an OpenPackageContext built over the same
 * stream. The second OpenContainer overload continues an earlier attempt, using its accepted
 * policy notes or offline password.
 */
using System.Net;
using Obrabex.Libraries.Packages.ExceptionWrappers;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
namespace Obrabex.Libraries.Packages.Services
{
    public sealed class PackageDecrypter : IPackageDecrypter
    {
        private readonly IRequireMediaAccessInformation _mediaInfoProvider;
        private readonly IContainerReaderFactory _containerReaderFactory;
        private readonly IExceptionWrapperFactory _exceptionWrapperFactory;
        public PackageDecrypter(IRequireMediaAccessInformation mediaInfoProvider, IContainerReaderFactory containerReaderFactory,
            IExceptionWrapperFactory exceptionWrapperFactory)
        {
            _mediaInfoProvider = mediaInfoProvider;
            _containerReaderFactory = containerReaderFactory;
            _exceptionWrapperFactory = exceptionWrapperFactory;
        }
        public OpenPackageResult OpenContainer(Stream containerStream)
        {
            var unencryptedHeaderReader = _containerReaderFactory.CreateUnencryptedHeaderReader(containerStream);
            var accessRequest = CreateAccessRequest(unencryptedHeaderReader);
            return DecryptContainer(accessRequest, containerStream, unencryptedHeaderReader);
        }
        /// <summary>
        /// With an offline password, the passed result is updated in place and returned, relying on
        /// the OfflineInformation from an earlier open; the header is still read, but its access
        /// request goes unused. Without a password, the accepted policy notes ride on a fresh
        /// request and a brand-new result is returned.
        /// </summary>
        public OpenPackageResult OpenContainer(Stream containerStream, OpenPackageResult openPackageResult)
        {
            var unencryptedHeaderReader = _containerReaderFactory.CreateUnencryptedHeaderReader(containerStream);
            var accessRequest = CreateAccessRequest(unencryptedHeaderReader);
            if (openPackageResult.OfflinePassword != null)
            {
                openPackageResult.ValidateAccessRequestResult = AttemptOfflineAccess(openPackageResult);
                if (!openPackageResult.ValidateAccessRequestResult.Successful)
                {
                    return openPackageResult;
                }

                openPackageResult.OpenPackageContext = new OpenPackageContext(containerStream, openPackageResult.ValidateAccessRequestResult.AccessInfo, _containerReaderFactory);

                return openPackageResult;
            }

            accessRequest.AcceptedPolicyIds = openPackageResult.AcceptedPolicyNotes;
            return DecryptContainer(accessRequest, containerStream, unencryptedHeaderReader);
        }
        /// <summary>
        /// Offline information and media label are copied before validation, so even a refused
        /// result carries them; the as cast leaves OfflineInformation null when the header's
        /// extension handler is of another type.
        /// </summary>
        private OpenPackageResult DecryptContainer(MediaAccessRequest accessRequest, Stream containerStream, IUnencryptedHeaderReader unencryptedHeader)
        {
            var context = new OpenPackageResult();
            context.OfflineInformation = unencryptedHeader.ExtensionHandler as MediaOfflineInformation;
            context.MediaLabel = unencryptedHeader.MediaLabel;
            context.ValidateAccessRequestResult = ValidateAccessRequest(accessRequest, context);
            if (!context.ValidateAccessRequestResult.Successful)
            {
                return context;
            }
            context.OpenPackageContext = new OpenPackageContext(containerStream, context.ValidateAccessRequestResult.AccessInfo, _containerReaderFactory);
            return context;
        }
        /// <summary>
        /// MediaId is recorded before the provider call so that a failed result still names the
        /// media. AccessDeniedException, ConnectionPointException and WebException become
        /// unsuccessful results; other exceptions propagate to the caller.
        /// </summary>
        private ValidateAccessRequestResult ValidateAccessRequest(MediaAccessRequest accessRequest, OpenPackageResult openPackageResult)
        {
            try
            {
                openPackageResult.MediaId = accessRequest.MediaId;
                // A null access info from the provider yields an unsuccessful result without an
                // exception.
                return new ValidateAccessRequestResult(_mediaInfoProvider.ProvideMediaAccessInfo(accessRequest));
            }
            catch (AccessDeniedException e)
            {
                return ValidateAccessRequestFactory.CreateFromAccessDenied(_exceptionWrapperFactory.ToWrapper(e))
                    .FromReason(openPackageResult)
                    .Build();
            }
            catch (ConnectionPointException e)
            {
                return ValidateAccessRequestFactory.CreateFromConnectionPointException(_exceptionWrapperFactory.ToWrapper(e))
                    .FromReason(openPackageResult)
                    .Build();
            }
            catch (WebException e)
            {
                return ValidateAccessRequestFactory.CreateFromWebException(_exceptionWrapperFactory.ToWrapper(e))
                    .FromReason(openPackageResult)
                    .Build();
            }
        }
        /// <summary>
        /// Only AccessDeniedException is caught here, and the refusal is shaped with the offline
        /// variant of the reason step.
        /// </summary>
        private ValidateAccessRequestResult AttemptOfflineAccess(OpenPackageResult openPackageResult)
        {
            try
            {
                return new ValidateAccessRequestResult(openPackageResult.OfflineInformation.AccessOffline(openPackageResult.OfflinePassword, openPackageResult.AcceptedPolicyNotes));
            }
            catch (AccessDeniedException e)
            {
                return ValidateAccessRequestFactory.CreateFromAccessDenied(_exceptionWrapperFactory.ToWrapper(e))
                    .FromReasonOffline(openPackageResult)
                    .Build();
            }
        }
        /// <summary>
        /// Only MediaId is filled in here; accepted policy ids are added later by the continuing
        /// overload.
        /// </summary>
        private MediaAccessRequest CreateAccessRequest(IUnencryptedHeaderReader unencryptedHeaderReader)
        {
            return new MediaAccessRequest
            {
                MediaId = new MediaId(unencryptedHeaderReader.SDXParameters)
            };
        }
    }
}
