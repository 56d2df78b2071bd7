/*
 * Finishes an email after DEM analysis in three steps: it tags the item, swaps backing-file
 * attachments for normal ones, then writes the switch header and saves the item through
 * HeaderWriter.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Mapi;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    internal class EmailCompletor : DemCompletor
    {
        private readonly CompletionAttachmentProperties _completionProperties;
        private readonly int _processed;

        public EmailCompletor(CompletionAttachmentProperties completionProperties, bool cancelled, int processed) 
            : base(completionProperties, cancelled)
        {
            _completionProperties = completionProperties;
            _processed = processed;
        }

        public override void Complete()
        {
            // Tags are stored through MAPI only when the threat-protection policy has a service
            // location with a non-empty IdnHost. A null policy result or a null location skips
            // this step.
            if (!string.IsNullOrEmpty(_completionProperties.RequireThreatProtectionPolicy
                                                           .ProvideThreatProtection()
                                                           ?.RbpServiceLocation?.IdnHost))
            {
                MapiWriter.StoreTags(PropertyAccessorFinder.Find(_completionProperties.ItemWrapper), 
                                                         _completionProperties.DemInfo.ActiveDemInfo.Tags);

            }

            // Runs before the header write, so a size exception here leaves the header unwritten
            // and the item unsaved.
            ReplaceBackingFileAttachmentsForSend(_completionProperties.ItemWrapper.AttachmentsViewModel, _completionProperties.AttachmentProperties);

            // The DEM mechanism id, if there is one, becomes the header's demIdHint; a null
            // mechanism omits that field.
            HeaderWriter.SetSwitchHeader(SdxItemWrapperAbstraction.CreateForWrapper(_completionProperties.ItemWrapper), 
                                         _processed, 
                                         _completionProperties.DemInfo.Mechanism?.Id, 
                                         _completionProperties.DemInfo.ActiveDemInfo.Tags, 
                                         _completionProperties.RequireUserAccountInfo.UserAccountInfo.UserPrincipalName,
                                         _completionProperties.RequireClassificationPolicy.ProvideClassificationPolicy());
        }
    }
}
