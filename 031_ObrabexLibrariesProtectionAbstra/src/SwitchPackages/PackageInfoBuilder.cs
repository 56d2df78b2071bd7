/*
 * Fills one PackageInfo, created from a container, media properties and account info, through
 * chained With calls that each change it and return the same builder. Build returns that held
 * object. Nullable inputs are handled in two ways: some are replaced by an empty or default value,
 * others make the call do nothing.
 */
using System;
using System.Collections.Generic;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Libraries.ProtectionAbstraction.SwitchPackages
{
    public sealed class PackageInfoBuilder
    {
        private readonly PackageInfo _packageInfo;

        public PackageInfoBuilder(
            IContainer container,
            MediaProperties mediaProperties,
            IRequireUserAccountInfo accountInfo)
        {
            _packageInfo = new PackageInfo(container, mediaProperties, accountInfo);
            _packageInfo.AddTags(Array.Empty<string>());
        }

        public PackageInfoBuilder WithDataExchangeMechanism(DataExchangeMechanism? dem)
        {
            // A null mechanism becomes a default-constructed one, so this never stores null.
            _packageInfo.DataExchangeMechanism = dem ?? new DataExchangeMechanism();
            return this;
        }

        public PackageInfoBuilder WithRecipients(IEnumerable<RecipientInfo>? recipients)
        {
            // Null is a no-op: any recipients already added stay in place.
            if (recipients == null)
            {
                return this;
            }

            foreach (var recipient in recipients)
            {
                _packageInfo.AddRecipient(recipient);
            }

            return this;
        }

        public PackageInfoBuilder WithTags(IEnumerable<string>? tags)
        {
            // As with recipients, null leaves the current tags untouched.
            if (tags == null)
            {
                return this;
            }

            _packageInfo.AddTags(tags);
            return this;
        }

        public PackageInfoBuilder WithContainerFile(string? path)
        {
            // A null path is stored as an empty string.
            _packageInfo.ContainerFile = path ?? string.Empty;
            return this;
        }

        public PackageInfoBuilder WithMediaId(MediaId? mediaId)
        {
            // A null id becomes a default-constructed MediaId.
            _packageInfo.MediaId = mediaId ?? new MediaId();
            return this;
        }

        public PackageInfoBuilder WithApplication(DEMApplication application)
        {
            _packageInfo.Application = application;
            return this;
        }

        public IPackageInfo Build()
        {
            return _packageInfo;
        }
    }
}
