/*
 * Opens a package container for one access grant and works out what the viewer may do with it. The
 * constructor builds a reader from the stream, checks the directory hash, and turns the access
 * restrictions into download, extraction and secure-viewing flags. Attachment listing uses that
 * long-lived reader. Extract and open calls each build a fresh reader from a file path and dispose
 * it afterwards.
 */
using Obrabex.Libraries.Packages.Attachments;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Internal;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.Packages.Models
{
    public sealed class OpenPackageContext
    {
        private readonly MediaAccessInfo _mediaAccessInfo;
        private readonly IContainerReaderFactory _containerReaderFactory;
        /// <summary>
        /// This reader is built over the constructor's stream and backs Container and the
        /// attachment lookups for the object's whole lifetime.
        /// </summary>
        private readonly IContainerReader _containerReader;
        public CreatorInfo CreatedBy { get; set; }
        public DateTime SentAt { get; set; }
        public string Description { get; set; }
        public string Classification { get; set; }
        public int Sensitivity { get; set; }
        public bool CanDownload { get; set; }
        public bool CanExtractFiles { get; set; }
        public bool IntegrityVerified { get; set; }
        public bool SecureAccess { get; set; }
        public IContainer Container => _containerReader.Container;

        public bool IsAdvancedStructure { get; }
        /// <summary>
        /// The reader must exist before VerifyIntegrity runs, because the hash is computed over
        /// Container; a tampered package makes the constructor throw.
        /// </summary>
        public OpenPackageContext(Stream containerStream, MediaAccessInfo mediaAccessInfo, IContainerReaderFactory containerReaderFactory)
        {
            _mediaAccessInfo = mediaAccessInfo;
            _containerReaderFactory = containerReaderFactory;
            _containerReader = containerReaderFactory.CreateContainerReader(containerStream, _mediaAccessInfo);
            IntegrityVerified = VerifyIntegrity();
            // Download needs both NoPrint and NoExtract to be absent, while extraction needs only
            // NoExtract to be absent; NoPrint alone still allows extraction, blocks download and
            // turns on SecureAccess.
            CanDownload = !Utilities.HasRestriction(_mediaAccessInfo, "NoPrint") &&
                          !Utilities.HasRestriction(_mediaAccessInfo, "NoExtract");
            CanExtractFiles = !Utilities.HasRestriction(_mediaAccessInfo, "NoExtract");
            SecureAccess = Utilities.HasRestriction(_mediaAccessInfo, "NoPrint") || 
                           Utilities.HasRestriction(_mediaAccessInfo, "SDesktop");
            Description = _mediaAccessInfo.Description;
            Classification = _mediaAccessInfo.ClassificationDisplayName;
            CreatedBy = _mediaAccessInfo.CreatorInfo;
            // A default (unset) registration time falls back to the current UTC time.
            SentAt = _mediaAccessInfo.RegistrationUtc == default ? DateTime.UtcNow : _mediaAccessInfo.RegistrationUtc;
            Sensitivity = _mediaAccessInfo.Sensitivity;
            IsAdvancedStructure = _containerReader.IsComplexStructure() || !_containerReader.IsMessage();
        }

        /// <summary>
        /// Returns false when there is no stored directory hash or it is not SHA-256, since there
        /// is nothing to compare against; returns true on a match; throws
        /// ContainerCorruptedException when the computed hash is null or differs.
        /// </summary>
        private bool VerifyIntegrity()
        {
            if (_mediaAccessInfo.DirectoryHash == null
                || _mediaAccessInfo.DirectoryHash.Algorithm != DEMHashAlgorithms.SHA256)
            {
                return false; // cannot verify integrity in this case
            }

            var hash = Container.CalculateDirectoryHash(HashAlgorithmId.SHA256);
            if (hash == null || !hash.SequenceEqual(_mediaAccessInfo.DirectoryHash.Value))
            {
                throw new Obrabex.Sdx.Container.ContainerCorruptedException("The package has been tampered with");
            }

            return true;
        }

        /// <summary>
        /// The attachment list is fetched when the method is called, but the projection into
        /// AttachmentInfo is deferred until the result is enumerated.
        /// </summary>
        public IEnumerable<IAttachmentInfo> AttachmentInfo()
        {
            return _containerReader
                .AttachmentList()
                .Select(attachment => new AttachmentInfo(attachment.Name, attachment.NodeId));
        }

        public IAttachmentInfo AttachmentName(uint attachmentId)
        {
            var container = _containerReader
                .FindAttachment(attachmentId);

            return container != null ? new AttachmentInfo(container.Name, container.NodeId) : null;
        }

        /// <summary>
        /// Under secure access, extraction is refused before any file is opened; otherwise a
        /// separate reader on the package path does the work and is disposed when it returns.
        /// </summary>
        public IResultType ExtractAttachment(string pathToPackage, uint nodeId, string filename)
        {
            if (SecureAccess)
            {
                return AttachmentOpenResultTypes.SecureDocumentUnableToExtract;
            }

            using (var containerReader = _containerReaderFactory.CreateContainerReader(pathToPackage, _mediaAccessInfo))
            {
                return containerReader.Extract(nodeId, filename);
            }
        }

        public IResultType ExtractAttachmentToDirectory(string pathToPackage, uint nodeId, string temporaryPath)
        {
            using (var containerReader = _containerReaderFactory.CreateContainerReader(pathToPackage, _mediaAccessInfo))
            {
                return containerReader.ExtractToDirectory(nodeId, temporaryPath);
            }
        }
        /// <summary>
        /// Secure access routes to the secure viewer, which also receives the package path; any
        /// exception, including one raised while opening the reader, comes back as a FailureModel
        /// with its message instead of being thrown.
        /// </summary>
        public IResultType OpenAttachment(string pathToPackage, uint nodeId, string temporaryPath)
        {
            try
            {
                using (var containerReader = _containerReaderFactory.CreateContainerReader(pathToPackage, _mediaAccessInfo))
                {
                    if (SecureAccess)
                    {
                        return containerReader.LaunchSecureViewer(nodeId, temporaryPath, pathToPackage);
                    }

                    return containerReader.Launch(nodeId, temporaryPath);
                }
            }
            catch (Exception ex)
            {
                return new FailureModel(ex.Message);
            }
        }

        /// <summary>
        /// Flags are built up from the arguments and the stored state: with isHtml true,
        /// IntegrityVerified false and isMessage false, the options are Html | DataFile. The header
        /// uses local DateTime.Now, not SentAt, and a null media label or creator is passed on as
        /// null.
        /// </summary>
        public string DecryptedHeader(DEMPolicy demPolicy, bool isHtml, bool isMessage, MediaId id)
        {
            var options = GetDecryptedHeaderOptions.None;
            if (isHtml)
            {
                options |= GetDecryptedHeaderOptions.Html;
            }

            if (IntegrityVerified)
            {
                options |= GetDecryptedHeaderOptions.HashedCopyOfMessageBody;
            }

            if (!isMessage)
            {
                options |= GetDecryptedHeaderOptions.DataFile;
            }

            return DEMPolicy.GetDecryptedHeader(
                demPolicy,
                DateTime.Now,
                Container?.MediaLabel,
                Classification,
                CreatedBy?.UserPrincipalName,
                id.ToString(),
                Sensitivity,
                options);
        }
    }
}
