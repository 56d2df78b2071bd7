using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    /// <summary>
    /// Handles completing an Email's Registry Max Size Has been Exceeded
    /// </summary>
    internal sealed class RegistryMaxSizeExceededCompletor : DemCompletor
    {
        private readonly CompletionAttachmentProperties _completionProperties;

        /// <summary>
        /// Initialises an instance of <see cref="RegistryMaxSizeExceededCompletor"/>
        /// </summary>
        /// <param name="completionProperties">
        /// The Completion Properties to act upon.
        /// </param>
        /// <param name="cancelled">
        /// If true, the <see cref="Completor"/> will handle completions differently as the DEM Has been Cancelled.
        /// </param>
        public RegistryMaxSizeExceededCompletor(CompletionAttachmentProperties completionProperties, bool cancelled)
            : base(completionProperties, cancelled)
        {
            // A typed copy is kept because the base class holds only the general
            // CompletionProperties.
            _completionProperties = completionProperties;
        }

        /// <summary>
        /// Completes an Outlook Scenario
        /// </summary>
        public override void Complete()
        {
            // Backing attachments are replaced first, so the inner format check and the header see
            // the final attachment set.
            ReplaceBackingFileAttachmentsForSend(_completionProperties.ItemWrapper.AttachmentsViewModel, _completionProperties.AttachmentProperties);

            SwitchOutlookPackager.EnsureSupportedInnerFormat(_completionProperties.ItemWrapper);

            // The header marks the message with Automatic mode and no mechanism or tags, unlike
            // the packager path, which marks ForceOn.
            HeaderWriter.SetSwitchHeader(Obrabex.Sdx.Office.Outlook.Send.Abstractions.SdxItemWrapperAbstraction.CreateForWrapper(_completionProperties.ItemWrapper), Dem.GatewayMode.Automatic, null, null, _completionProperties.RequireUserAccountInfo.UserAccountInfo.UserPrincipalName, _completionProperties.RequireClassificationPolicy.ProvideClassificationPolicy());
        }
    }
}
