/*
 * Collects the parts of a package description through chained setters and builds a PackageInfo
 * from them. The setters only store values, so they can be called in any order and the last call
 * wins. Build requires user account info, a container and media properties and passes these three
 * to the PackageInfo constructor. It then sets the mechanism, container file, media id and
 * application, and finally adds recipients one at a time and tags as one batch. Optional parts
 * left unset are passed on unset, or skipped in the case of recipients and tags.
 */
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;
using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager.SwitchPackages
{
    internal class PackageInfoBuilder
    {
        private MediaProperties _mediaProperties;
        private IContainer _container;
        private Libraries.SessionRequirements.IRequireUserAccountInfo _userAccountInfo;
        private DataExchangeMechanism _dataExchangeMechanism;
        private string _containerFile;
        private IEnumerable<RecipientInfo> _recipients;
        private MediaId _mediaId;
        /// <summary>
        /// Stored by WithApplication; PackageInfoFactory always sets it to DEMApplication.Email.
        /// </summary>
        private DEMApplication _emailClient;
        private IEnumerable<string> _deminfoTags;

        private PackageInfoBuilder() { }
        public static PackageInfoBuilder Create() => new PackageInfoBuilder();

        public PackageInfoBuilder WithMediaProperties(MediaProperties mediaProperties)
        {
            _mediaProperties = mediaProperties;
            return this;
        }

        public PackageInfoBuilder WithContainer(IContainer container)
        {
            _container = container;
            return this;
        }

        public PackageInfoBuilder WithUserAccountInfo(Libraries.SessionRequirements.IRequireUserAccountInfo userAccountInfo)
        {
            _userAccountInfo = userAccountInfo;
            return this;
        }

        public PackageInfoBuilder WithMechanism(DataExchangeMechanism dataExchangeMechanism)
        {
            _dataExchangeMechanism = dataExchangeMechanism;
            return this;
        }

        public PackageInfoBuilder WithContainerFile(string containerFile)
        {
            _containerFile = containerFile;
            return this;
        }

        public PackageInfoBuilder WithRecipients(IEnumerable<RecipientInfo> recipients)
        {
            _recipients = recipients;
            return this;
        }

        public PackageInfoBuilder WithMediaId(MediaId mediaId)
        {
            _mediaId = mediaId;
            return this;
        }

        public PackageInfoBuilder WithApplication(DEMApplication emailClient)
        {
            _emailClient = emailClient;
            return this;
        }

        public PackageInfoBuilder WithTags(IEnumerable<string> deminfoTags)
        {
            _deminfoTags = deminfoTags;
            return this;
        }


        public IPackageInfo Build()
        {
            // The checks run in this order, so when several parts are missing the exception names
            // the first setter in this order. For example, with both container and media
            // properties missing it reports WithContainer.
            if (_userAccountInfo == null) { throw new BuilderConfigurationException("Builder incorrectly configured", nameof(WithUserAccountInfo)); }
            if (_container == null) { throw new BuilderConfigurationException("Builder incorrectly configured", nameof(WithContainer)); }
            if (_mediaProperties == null) { throw new BuilderConfigurationException("Builder incorrectly configured", nameof(WithMediaProperties)); }

            // Only these three values go through the constructor. The rest are set as properties,
            // and recipients and tags go through PackageInfo methods afterwards.
            var info = new PackageInfo(_container, _mediaProperties, _userAccountInfo)
            {
                DataExchangeMechanism = _dataExchangeMechanism,
                ContainerFile = _containerFile,
                MediaId = _mediaId,
                Application = _emailClient,
            };

            AddRecipients(info);
            AddTags(info);
            return info;
        }

        private void AddRecipients(PackageInfo info)
        {
            // A null sequence is skipped. Otherwise each recipient is passed to AddRecipient in
            // enumeration order, and an empty sequence adds nothing.
            if (_recipients == null) { return; }
            foreach (var recipient in _recipients) { info.AddRecipient(recipient); }
        }

        private void AddTags(PackageInfo info)
        {
            // When tags are present, the whole sequence goes to a single AddTags call.
            if (_deminfoTags != null) { info.AddTags(_deminfoTags); }
        }
    }
}
