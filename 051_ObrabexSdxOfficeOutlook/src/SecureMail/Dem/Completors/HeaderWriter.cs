/*
 * Writes the switch header onto an item. The first overload assembles the fields from the item and
 * its arguments and stores them through the second overload. It then clears the item's draft and
 * decrypted switch messages, sets the label category from the classification policy, and saves the
 * item. Optional fields are omitted when empty, while software, labelID and processed are always
 * written.
 */
using System.Linq;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    internal static class HeaderWriter
    {
        public static void SetSwitchHeader(ISdxItemWrapperAbstraction wrapper, 
            int processed, string demHintId, string[] tags, string upn, ClassificationPolicy policy)
        {
            var header = new StructuredHeader(string.Empty);
            
            if (!OutlookExtensions.IsNullOrEmpty(upn))
            {
                header.SetField("switchID", upn);
            }

            header.SetField("software", $"outlook plugin/{Utilities.GetAddinVersion()}");
            header.SetField("labelID", wrapper.ClassificationId);
            header.SetField("processed", processed.ToString());

            if (wrapper.NotBeforeUtc != null)
            {
                // The "r" format does not convert the value, so NotBeforeUtc and NotAfterUtc must
                // already be UTC.
                header.SetField("notbefore", wrapper.NotBeforeUtc.Value.ToString("r"));
            }

            if (wrapper.NotAfterUtc != null)
            {
                header.SetField("notafter", wrapper.NotAfterUtc.Value.ToString("r"));
            }

            if (!string.IsNullOrEmpty(demHintId))
            {
                header.SetField("demIdHint", demHintId);
            }

            if (tags != null && tags.Any())
            {
                header.SetField("tags",
                    tags.Aggregate(string.Empty, (current, tag) => current + tag + ";"));
            }

            SetSwitchHeader(wrapper, header);

            wrapper.DraftSwitchMessage = null;
            wrapper.DecryptedSwitchMessage = null;

            ItemCategories.SetSwitchLabelCategory(policy, wrapper);
            
            wrapper.Save();
        }

        public static void SetSwitchHeader(ISdxItemWrapperAbstraction wrapper, StructuredHeader header)
        {
            var headerString = header.ToString();
            // Drops the first two characters and the last character of the serialized header. A
            // string shorter than three characters makes Substring throw.
            headerString = headerString.Substring(2, header.ToString().Length - 3);
            wrapper.SetHeader(Registry.XSwitchHeader, headerString);
        }
    }
}
