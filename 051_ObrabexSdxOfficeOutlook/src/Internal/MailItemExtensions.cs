/*
 * Extension helpers over Outlook interop mail items and attachments. They parse the raw transport
 * headers into a lookup, read single MAPI properties through an item's PropertyAccessor, classify
 * attachments as inline, remote, backing or .switch files, and permanently delete a message.
 * Header access runs from Headers through HeaderLookup to GetHeaderString, so each call re-reads
 * and re-parses the whole header block. The attachment checks read one property value at a time.
 * Several of them release the COM wrappers they obtain, either explicitly through Marshal or
 * through WithComCleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Microsoft.Office.Interop.Outlook;
using Obrabex.libraries.OutlookDeveloperFramework;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    static class MailItemExtensions
    {
        /// <summary>
        /// Delegates to the shared recipient-removal helper, passing it the item's Recipients
        /// collection.
        /// </summary>
        public static void RemoveAllRecipients(this MailItem item) => AppointmentItemClassExtensions.RemoveAll(item.Recipients);

        /// <summary>
        /// In Multiline mode this matches one header at each line start: a key of letters, digits
        /// and hyphens, then a colon with optional spaces or tabs, then a value that may run over
        /// folded lines (CRLF followed by a space or tab), then a closing CRLF. For "Subject:
        /// Hi\r\n there\r\n" the key is Subject and the value is "Hi\r\n there", with the fold
        /// kept. A last header without a trailing CRLF is not matched.
        /// </summary>
        const string HeaderRegex = @"^(?<header_key>[-A-Za-z0-9]+)(?<seperator>:[ \t]*)(?<header_value>([^\r\n]|\r\n[ \t]+)*)(?<terminator>\r\n)";
        
        /// <summary>
        /// Returns every value of the named header in order of appearance, or an empty array when
        /// the header is absent. The name must match the header's spelling exactly, because the
        /// lookup uses the default case-sensitive string comparison.
        /// </summary>
        public static string[] Headers(this MailItem mailItem, string name)
        {
            var headers = HeaderLookup(mailItem);
            return headers.Contains(name) ? headers[name].ToArray() : new string[] {};            
        }

        public static System.Linq.ILookup<string, string> HeaderLookup(this MailItem mailItem)
        {
            var headerString = GetHeaderString(mailItem);
            // Groups the matches by header key, so a header that appears several times becomes
            // several values under one key.
            return
                Regex.Matches(headerString, HeaderRegex, RegexOptions.Multiline).Cast<Match>().ToLookup(  h => h.Groups["header_key"].Value,
                                                                                                        h => h.Groups["header_value"].Value);
         }

        public static string GetHeaderString(this MailItem mailItem)
        {
            var propertyAccessor = mailItem.PropertyAccessor;
            // Reads the raw transport header block through the PropertyAccessor; this is the text
            // that HeaderLookup parses.
            return (string)propertyAccessor.GetProperty(Mapi.MapiPropertyTags.PR_TRANSPORT_MESSAGE_HEADERS);            
        }

        /// <summary>
        /// The integer getters below unbox the property value directly, so a missing or non-integer
        /// value makes them throw. IsInlineAttachment wraps each call in its own try for this
        /// reason.
        /// </summary>
        public static int GetAttachmentMethod(this PropertyAccessor propertyAccessor)
        {
            return (int) propertyAccessor.GetProperty(Mapi.MapiPropertyTags.PR_ATTACH_METHOD);
        }

        public static int GetAttachmentFlags(this PropertyAccessor propertyAccessor)
        {
            return (int) propertyAccessor.GetProperty(Mapi.MapiPropertyTags.PR_ATTACHMENT_FLAGS);
        }

        public static int GetAttachFlags(this PropertyAccessor propertyAccessor)
        {
            return (int)propertyAccessor.GetProperty(Mapi.MapiPropertyTags.PR_ATTACH_FLAGS);
        }

        public static string GetAttachmentContentId(this PropertyAccessor propertyAccessor)
        {
            return (string) propertyAccessor.GetProperty(Mapi.MapiPropertyTags.PR_ATTACH_CONTENT_ID);
        }

        public static string GetMimeType(this PropertyAccessor propertyAccessor)
        {
            // Boxes the property value and takes its string form; an empty tag comes back as
            // string.Empty.
            var mimeTag = ((object) propertyAccessor.GetProperty(Mapi.MapiPropertyTags.PR_ATTACH_MIME_TAG)).ToString();
            return mimeTag.IsNullOrEmpty() ? string.Empty : mimeTag;
        }

        /// <summary>
        /// Tests for an inline attachment in a fixed order and returns on the first hit: an OLE
        /// attachment, then the attachment-flags property equal to 0x08, then the attach-flags
        /// property equal to 0x04, then an image with a content id and a reported size of zero.
        /// Each property check has its own try, so a missing property only skips that one check.
        /// </summary>
        public static bool IsInlineAttachment(this Attachment attachment)
        {
            // OLE attachments are decided before the PropertyAccessor is fetched, so no wrapper
            // needs releasing on this path.
            if (attachment.Type == OlAttachmentType.olOLE)
                return true;
            
            var propertyAccessor = attachment.PropertyAccessor;
            try
            {

                try
                {
                    if (propertyAccessor.GetAttachmentFlags() == 0x08)
                        return true;
                }
                catch (System.Exception)
                {
                    // ignored as not all items contain this property attribute.
                }

                try
                {
                    if (propertyAccessor.GetAttachFlags() == 0x04)
                        return true;
                }
                catch (System.Exception)
                {
                    // ignored as not all items contain this property attribute.
                }

                // This check could be used for more indepth checking, all other options have so far been seen too.
                try
                {
                    // All three conditions must hold: a non-empty content id, a Size of 0, and a
                    // MIME tag containing "image" in any case. For example, content id "img1",
                    // size 0 and tag "image/png" return true; the same with tag "application/pdf"
                    // do not.
                    if (!propertyAccessor.GetAttachmentContentId().IsNullOrEmpty()
                        && attachment.Size == 0
                        && propertyAccessor.GetMimeType().ToLower().Contains("image"))
                        return true;
                }
                catch (System.Exception)
                {
                    // ignored as not all items contain this property attribute.
                }           
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try, so the
                // PropertyAccessor wrapper is released once for each call that fetched it.
                if (System.Runtime.InteropServices.Marshal.IsComObject(propertyAccessor)) System.Runtime.InteropServices.Marshal.ReleaseComObject(propertyAccessor);
            }

            return false;
        }

        /// <summary>
        /// Determines if the attachment is a remote target
        /// </summary>
        /// <param name="attachment"></param>
        /// <returns></returns>
        public static bool IsRemoteFile(this Attachment attachment)
        {
            try
            {
                // Only web attachments whose PathName begins with "http" count, which covers
                // "https" paths too. Because of short-circuiting, PathName is read only for web
                // attachments.
                return attachment.Type == OlAttachmentType.olWebAttachment &&                       
                       attachment.PathName.StartsWith("http");                 
            }
            catch (System.Exception) // a remote file that will not download will cause this to throw an 'Application Not Available' message.
            {                
                return false;
            }                        
        }

        /// <summary>
        /// Determines whether the attachment is a Backing File which contains the address to the remote file
        /// </summary>
        /// <param name="attachment"></param>
        public static bool IsBackingFile(this Attachment attachment)
        {
            // Falls back to FileName when DisplayName is null or empty. The suffix check is
            // case-sensitive, so "x.SWITCHTRANSFER" is not a backing file.
            var name = attachment.DisplayName.IsNullOrEmpty() ? attachment.FileName : attachment.DisplayName;
            return name.EndsWith(".switchTransfer");
        }

        /// <summary>
        /// retrieves the location in the filesystem of the remote file 
        /// </summary>
        /// <param name="attachment"></param>
        public static string GetBackingFileLocation(this Attachment attachment)
        {
            if (!IsBackingFile(attachment))
                return null;

            // Saves the attachment to a fresh temporary path, reads the entire file as text and
            // then deletes the file, so the returned string is the attachment's full text content.
            var path = Path.GetTempFileName();
            attachment.SaveAsFile(path);
            string url = File.ReadAllText(path);
            File.Delete(path);
            return url;
        }

        /// <summary>
        /// Saves a key to the message to identify it as deleted when loaded later,
        /// and then moves the message into the deleted items folder before deleting it.
        /// </summary>
        public static void HardDelete(this MailItem mailItem)
        {
            // Set by whichever phase completes its Delete call; if it stays false, the method
            // falls back to a plain delete below.
            bool success = false;
            if (mailItem != null)
            {
                // The session's default Deleted Items folder is the move target in phase one and
                // the place searched in phase two.
                Folder junkFolder = (Folder)Globals.SwitchAddin.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
                if (junkFolder != null)
                {
                    try
                    {
                        // Phase one: move the message into Deleted Items and work on the returned
                        // item. It is marked read and its subject replaced with the
                        // "::switchdelete::" marker, and these changes are saved before the item
                        // is deleted from that folder.
                        MailItem movedMsg = mailItem.Move(junkFolder) as MailItem;
                        if (movedMsg != null)
                        {
                            movedMsg.UnRead = false;
                            movedMsg.Subject = "::switchdelete::";
                            movedMsg.Save();
                            movedMsg.Delete();
                            success = true;
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(movedMsg);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"Failed to Delete Phase 1 item: {ExceptionDumper.Dump(e)}");
                        // Phase two: tag the original item with a "switchdelete" custom property,
                        // save and delete it, then find the tagged item in Deleted Items and
                        // delete it there too.
                        try
                        {
                            mailItem.UnRead = false;
                            SwitchItemProperties.Add(mailItem.ItemProperties, "switchdelete", true);
                            mailItem.Save();
                            mailItem.Delete();
                            // success is set before the search, so a failure while scanning
                            // Deleted Items is traced but does not trigger the plain-delete
                            // fallback.
                            success = true;

                            // Outlook collections are 1-based, so the loop runs from 1 to Count
                            // inclusive. Items that are not mail items are skipped, and the scan
                            // stops at the first item carrying the property.
                            for (int i = 1; i <= junkFolder.Items.Count; i++)
                            {
                                var movedItem = junkFolder.Items[i] as MailItem;
                                if (movedItem != null)
                                {
                                    if (SwitchItemProperties.Get(movedItem.ItemProperties, "switchdelete") != null)
                                    {
                                        movedItem.Delete();
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(movedItem);
                                        break;
                                    }
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(movedItem);
                                }
                            }
                        }
                        catch (System.Exception f)
                        {
                            Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"Failed to Delete Phase 2 item: {ExceptionDumper.Dump(f)}");
                        }
                    }
                    // Released after both phases, whether or not either phase succeeded.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(junkFolder);
                }

                // Last resort when neither phase deleted the item: a plain Delete. If even that
                // throws, the item is closed with its changes discarded.
                if (!success)
                {
                    try
                    {
                        mailItem.UnRead = false;
                        mailItem.Delete();                        
                    }
                    catch (System.Exception g)
                    {
                        Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1,$"Failed to Soft Delete item: {ExceptionDumper.Dump(g)}");
                        mailItem.Close(OlInspectorClose.olDiscard);
                    }
                }
            }          
        }

        public static bool HasSwitchAttachment(this MailItem item)
        {
            // An attachment qualifies if it is not OLE and its FileName ends with ".switch".
            // WithComCleanup releases the Attachments collection when the using block ends.
            using (var attachments = item.Attachments.WithComCleanup())
                return attachments.Resource.ComLinq<Attachment>().Any(x => x.Type != OlAttachmentType.olOLE && x.FileName.EndsWith(".switch"));
        }

        /// <summary>
        /// Checks if the email contains a single .switch file attachment
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true if one, false if more or none</returns>
        public static bool HasOneSwitchAttachment(this MailItem item)
        {
            // Counts the same matches as HasSwitchAttachment and requires exactly one. A backing
            // file named "a.switchTransfer" does not end with ".switch", so it is not counted.
            using (var attachments = item.Attachments.WithComCleanup())
                return attachments.Resource.ComLinq<Attachment>().Count(x => x.Type != OlAttachmentType.olOLE && x.FileName.EndsWith(".switch")) == 1;
        }
    }
}
