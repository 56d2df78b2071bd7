/*
 * Extends the completion bundle with the threat-protection policy and the item's captured size
 * figures. EmailCompletor uses the policy to decide whether DEM tags are stored on the item. It
 * uses the size figures when it swaps backing-file attachments for normal ones before sending.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.Office.Outlook.DataContracts;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    internal class CompletionAttachmentProperties : CompletionProperties
    {
        public IRequireThreatProtectionPolicy RequireThreatProtectionPolicy { get; }
        public AttachmentProperties AttachmentProperties { get; }

        public CompletionAttachmentProperties(
            IRequireClassificationPolicy requireClassificationPolicy, 
            ISdxItemWrapper itemWrapper, 
            IRequireUserAccountInfo requireUserAccountInfo,
            IRequireThreatProtectionPolicy requireThreatProtectionPolicy,
            AttachmentProperties attachmentProperties,
            DemInfo demInfo) 
            : base(requireClassificationPolicy, itemWrapper, requireUserAccountInfo, demInfo)
        {
            RequireThreatProtectionPolicy = requireThreatProtectionPolicy;
            AttachmentProperties = attachmentProperties;
        }
    }
}
