using Obrabex.Libraries.SessionManagement.Requires;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using GatewayMode = Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.GatewayMode;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Handlers
{
    /// <summary>
    /// Creates a Dem Completor.
    /// </summary>
    internal interface IDemCompletionBuilder
    {
        /// <summary>
        /// Creates a Dem Completor.
        /// </summary>
        DemCompletor Create(SwitchOutlookPackager outlookPackager);

        /// <summary>
        /// Creates a <see cref="DemCompletor"/> if the max size registry is exceeded.
        /// </summary>
        /// <param name="predicate">Should be true if controlled max size is exceed</param>
        /// <param name="maxRegistrySize">The registry size that the DEM policy is limited to</param>
        /// <returns>The DEM Completor or Null</returns>
        DemCompletor CreateIfRequired(Predicate<long> predicate, long maxRegistrySize);

        /// <summary>
        /// Creates a <see cref="DemCompletor"/> if the Email Plain Text DEM Type is in scope.
        /// </summary>
        /// <param name="predicate">Should be true if the Email Plain Text DEM Type is in scope.</param>
        /// <returns>The DEM Completor or Null</returns>
        DemCompletor CreateIfEmailPlainTextDemType(Predicate<DEMType> predicate);

        /// <summary>
        /// Creates a <see cref="DemCompletor"/> if the Body or Attachment DEM Type is in scope.
        /// </summary>
        /// <param name="predicate">Should be true if the Body or Attachment DEM Type is in scope.</param>
        /// <returns>The DEM Completor or Null</returns>
        DemCompletor CreateIfBodyOrAttachmentDemType(Predicate<DEMType> predicate, GatewayMode forceGatewayMode);

        /// <summary>
        /// Adds the <see cref="ISdxItemWrapper"/> to the Builder.
        /// </summary>
        /// <param name="itemWrapper">The wrapper for Outlook to be completed.</param>
        /// <returns>itself.</returns>
        IDemCompletionBuilder WithItemWrapper(ISdxItemWrapper itemWrapper);

        /// <summary>
        /// Adds the <see cref="DemInfo"/> to the Builder.
        /// </summary>
        /// <param name="demInfo">Information about the required Dem Properties</param>
        /// <returns>itself.</returns>
        IDemCompletionBuilder WithDemInfo(DemInfo demInfo);

        /// <summary>
        /// Adds the properties of the Attachment to the Builder.
        /// </summary>
        /// <param name="attachmentProperties">Properties of the Email's Attachments</param>
        /// <returns>itself.</returns>
        IDemCompletionBuilder WithAttachmentProperties(AttachmentProperties attachmentProperties);
    }

    /// <summary>
    /// Builds up Dem Completors.
    /// This can be used to specify individual parts of the configuration.
    /// </summary>
    internal sealed class DemCompletionBuilder : IDemCompletionBuilder
    {
        #region [ Dependencies ]

        /// <summary>
        /// These policy and account sources are shared by every completor this builder creates, so
        /// each completor reads the policy at completion time rather than at build time.
        /// </summary>
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;
        private readonly IRequireUserAccountInfo _requireUserAccountInfo;
        private readonly IRequireThreatProtectionPolicy _requireThreatProtectionPolicy;

        #endregion

        #region [ Properties ]

        /// <summary>
        /// The builder state is set by the With methods and read by every Create method, so call
        /// the With methods first; a Create call before them passes null for the missing parts.
        /// </summary>
        private ISdxItemWrapper _itemWrapper;
        private AttachmentProperties _attachmentProperties;
        private DemInfo _demInfo;

        #endregion

        /// <summary>
        /// Creates an instance of <see cref="IDemCompletionBuilder"/>
        /// </summary>
        public DemCompletionBuilder(IRequireClassificationPolicy requireClassificationPolicy,  IRequireUserAccountInfo requireUserAccountInfo, IRequireThreatProtectionPolicy requireThreatProtectionPolicy)
        {
            // The dependencies are stored without null checks, so a null one only fails once a
            // completor reads it.
            _requireClassificationPolicy = requireClassificationPolicy;
            _requireUserAccountInfo = requireUserAccountInfo;
            _requireThreatProtectionPolicy = requireThreatProtectionPolicy;
        }

        /// <summary>
        /// Creates a Dem Completor.
        /// </summary>
        public DemCompletor Create(SwitchOutlookPackager outlookPackager)
        {
            // The packager is handed over and the completor disposes it inside Complete, so the
            // caller must not dispose or reuse it after this call.
            return new SwitchPackagerCompletor(new CompletionPackagerProperties( _requireClassificationPolicy, _itemWrapper, _requireUserAccountInfo, _demInfo, outlookPackager), false);
        }

        /// <summary>
        /// Creates a <see cref="DemCompletor"/> if the Body or Attachment DEM Type is in scope.
        /// </summary>
        /// <param name="predicate">Should be true if the Body or Attachment DEM Type is in scope.</param>
        /// <returns>The DEM Completor or Null</returns>
        public DemCompletor CreateIfBodyOrAttachmentDemType(Predicate<DEMType> predicate, GatewayMode forceGatewayMode)
        {
            // ForceOff always yields an EmailCompletor and skips the predicate, and ForceOn always
            // yields null. Only Automatic asks the predicate, first for BodyAndAttachment and then
            // for AttachmentOnly, and the second is skipped when the first is true.
            return forceGatewayMode == GatewayMode.ForceOff || (forceGatewayMode == GatewayMode.Automatic && ( predicate(DEMType.BodyAndAttachment) || predicate(DEMType.AttachmentOnly)))
                ? new EmailCompletor(
                    new CompletionAttachmentProperties( _requireClassificationPolicy, _itemWrapper, _requireUserAccountInfo, _requireThreatProtectionPolicy, _attachmentProperties, _demInfo),
                    false,
                    DocumentType.LeaveAsIs)
                : null;
        }

        /// <summary>
        /// Creates a <see cref="DemCompletor"/> if the Email Plain Text DEM Type is in scope.
        /// </summary>
        /// <param name="predicate">Should be true if the Email Plain Text DEM Type is in scope.</param>
        /// <returns>The DEM Completor or Null</returns>
        public DemCompletor CreateIfEmailPlainTextDemType(Predicate<DEMType> predicate)
        {
            // The predicate is asked only for EmailEncryption, and when it is true the completor
            // is built with DocumentType.Text, unlike the body or attachment path, which uses
            // LeaveAsIs.
            return predicate(DEMType.EmailEncryption) 
                ? new EmailCompletor(
                    new CompletionAttachmentProperties( _requireClassificationPolicy, _itemWrapper, _requireUserAccountInfo, _requireThreatProtectionPolicy, _attachmentProperties, _demInfo),
                    false,
                    DocumentType.Text)
                : null;
        }

        /// <summary>
        /// Adds the <see cref="ISdxItemWrapper"/> to the Builder.
        /// </summary>
        /// <param name="itemWrapper">The wrapper for Outlook to be completed.</param>
        /// <returns>itself.</returns>
        public IDemCompletionBuilder WithItemWrapper(ISdxItemWrapper itemWrapper)
        {
            // A later call replaces the earlier wrapper, so the last value set wins for every
            // completor created afterwards.
            _itemWrapper = itemWrapper;
            return this;
        }

        /// <summary>
        /// Adds the <see cref="DemInfo"/> to the Builder.
        /// </summary>
        /// <param name="demInfo">Information about the required Dem Properties</param>
        /// <returns>itself.</returns>
        public IDemCompletionBuilder WithDemInfo(DemInfo demInfo)
        {
            _demInfo = demInfo;
            return this;
        }

        /// <summary>
        /// Adds the properties of the Attachment to the Builder.
        /// </summary>
        /// <param name="attachmentProperties">Properties of the Email's Attachments</param>
        /// <returns>itself.</returns>
        public IDemCompletionBuilder WithAttachmentProperties(AttachmentProperties attachmentProperties)
        {
            // A later call replaces the earlier value, and completors created before this call
            // keep the value they were built with.
            _attachmentProperties = attachmentProperties;
            return this;
        }

        /// <summary>
        /// Creates a <see cref="DemCompletor"/> if the max size registry is exceeded.
        /// </summary>
        /// <param name="predicate">Should be true if controlled max size is exceed</param>
        /// <param name="maxRegistrySize">The registry size that the DEM policy is limited to</param>
        /// <returns>The DEM Completor or Null</returns>
        public DemCompletor CreateIfRequired(Predicate<long> predicate, long maxRegistrySize)
        {
            // The predicate receives the limit and decides on its own whether the limit is
            // exceeded; for example, a limit of 10485760 yields a completor only when the
            // predicate returns true for it, otherwise null.
            return predicate(maxRegistrySize) 
                ? new RegistryMaxSizeExceededCompletor(
                    new CompletionAttachmentProperties( _requireClassificationPolicy, _itemWrapper, _requireUserAccountInfo, _requireThreatProtectionPolicy, _attachmentProperties, _demInfo),
                      false)
                : null;
        }
    }
}
