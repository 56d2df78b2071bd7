/*
 * Builds the IPackageInfo for a switch package from an Outlook item. CreatePackageInfo looks up
 * the active security label and turns the item's dates, subject and label into MediaProperties. It
 * then configures a PackageInfoBuilder with the exchange mechanism, container file path,
 * recipients, a newly requested media id, the Outlook application and the DEM tags. When a fixed
 * MAPI property on the item holds values, those are added as tags as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.ProtectionAbstraction.SwitchPackages;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Send.OutlookPerformers;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Send.SwitchPackages
{
    class PackageInfoCreator
    {
        private readonly IRequireClassificationPolicy _classificationPolicy;
        private readonly IRequireUserAccountInfo _userAccountInfo;
        private readonly IPackagerServices _packagerServices;

        public PackageInfoCreator(IRequireClassificationPolicy classificationPolicy, IRequireUserAccountInfo userAccountInfo, IPackagerServices packagerServices)
        {
            _classificationPolicy = classificationPolicy;
            _userAccountInfo = userAccountInfo;
            _packagerServices = packagerServices;
        }

        /// <summary>
        /// This method has a side effect: it writes the label Id back to wrapper.ClassificationId.
        /// A null label sets both the Id and the name to empty strings. BurningUtc is taken at call
        /// time.
        /// </summary>
        private MediaProperties BuildMediaProperties(ISdxItemWrapperAbstraction wrapper, SecurityLabel label)
        {
            return new MediaProperties
            {
                BurningUtc = DateTime.UtcNow,
                NotBeforeUtc = wrapper.NotBeforeUtc,
                NotAfterUtc = wrapper.NotAfterUtc,
                Description = wrapper.Subject,
                SecurityLabelId = wrapper.ClassificationId = label?.Id ?? string.Empty,
                SecurityLabelName = label?.Name ?? string.Empty
            };
        }

        private SecurityLabel SecurityLabelFor(string securityLabelId)
        {
            // Uses an exact, case-sensitive Id match against the required policy and returns null
            // when nothing matches. BuildMediaProperties accepts that null.
            return _classificationPolicy.ProvideClassificationPolicy().Labels.FirstOrDefault(l => l.Id == securityLabelId);
        }

        public IPackageInfo CreatePackageInfo(ISdxItemWrapperAbstraction wrapper, DemInfo demInfo, Sdx.Container.IContainer container, IMapiPerformer performer, IEnumerable<RecipientInfo> recipients, string temporaryPath)
        {
            var securityLabel = SecurityLabelFor(demInfo.ActiveDemInfo.SecurityLabelId);
            var mediaProperties = BuildMediaProperties(wrapper, securityLabel);

            var builder = new PackageInfoBuilder(
                    container,
                    mediaProperties,
                     _userAccountInfo);

            builder.WithDataExchangeMechanism(demInfo.Mechanism)
                .WithContainerFile($@"{temporaryPath}{container.MediaLabel}.switch")
                .WithRecipients(recipients)
                .WithMediaId(_packagerServices.GetMediaId())
                .WithApplication(DEMApplication.Outlook)
                .WithTags(demInfo.ActiveDemInfo.Tags);

            var items = performer.PerformMapiRetrievel(wrapper.UnderlyingWrapper, "http://schemas.microsoft.com/mapi/proptag/0x7D25001E");

            if (items != null)
            {
                builder.WithTags(items);
            }

            return builder.Build();
        }
    }
}
