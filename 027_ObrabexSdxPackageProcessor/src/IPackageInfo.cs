/*
 * Describes a package being sealed. Packagers fill in MediaId when it is absent and write
 * Container to ContainerFile; ContainerWriter then stores the SHA-256 DirectoryHash.
 * CalculateHashAndUploadParts runs after the write and supplies UploadParts, and registration
 * calls UpdateContents before GetMediaInfo.
 */
using System;
using System.Collections.Generic;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.PackageProcessor
{
    public interface IPackageInfo
    {
        MediaId MediaId { get; set; }
        MediaInfo GetMediaInfo();

        DataExchangeMechanism DataExchangeMechanism { get; set; }

        MediaProperties Properties { get; }


        void UpdateContents(bool includeFileInfo);
        MediaContents Contents { get; }

        String ContainerFile { get; set; }

        void AddTags(IEnumerable<string> tags);
        Int64 GetTotalSize();

        void AddRecipient(RecipientInfo recipientInfo);
        void AddRecipient(String emailAddress);

        IContainer Container { get; }
        void ClearRecipients();

        MediaOfflineInformation GetOfflineData(Secret key);

        HashInfo DirectoryHash { get; set; }

        /// <summary>
        /// Receives (total, done) pairs, which BasePackager passes on as the Hashing state.
        /// </summary>
        void CalculateHashAndUploadParts(Action<long, long> progress);

        UploadPart[] UploadParts { get; }
        DEMApplication Application { get; set; }
    }
}
