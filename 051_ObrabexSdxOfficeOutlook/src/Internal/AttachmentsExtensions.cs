using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>Adds files to an item's attachments as normal (by value) or inline (with a MIME content id) attachments, and removes them.</summary>
    internal static class AttachmentsExtensions
    {
        private const string PrAttachContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

        public static Attachment AddNormalAttachment(this Attachments attachments, string file, string name = null)
        {
            return attachments.Add(file, OlAttachmentType.olByValue, System.Type.Missing, name ?? Path.GetFileName(file));
        }

        public static Attachment AddInlineAttachment(this Attachments attachments, string file, string name, string contentId)
        {
            var attachment = attachments.AddNormalAttachment(file, name);
            if (!string.IsNullOrEmpty(contentId))
            {
                attachment.PropertyAccessor.SetProperty(PrAttachContentId, contentId.Trim('<', '>'));
            }
            return attachment;
        }

        /// <summary>Deletes every attachment the filter accepts; Outlook's collection is 1-based, so it is walked from the end.</summary>
        public static void RemoveAllAttachments(this Attachments attachments, Func<Attachment, bool> filter)
        {
            for (var i = attachments.Count; i >= 1; i--)
            {
                var attachment = attachments[i];
                if (filter(attachment))
                {
                    attachment.Delete();
                }
                attachment.ReleaseComObject();
            }
        }

        /// <summary>Releases the runtime callable wrapper of a COM object; anything else is left alone.</summary>
        public static void ReleaseComObject(this object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
