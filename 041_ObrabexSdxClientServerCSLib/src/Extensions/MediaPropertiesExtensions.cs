/*
 * Builds a TemplateExpander filled with placeholder values for a media item. These cover its
 * label, description, download link, id and classification, the sender's account fields, and the
 * encryption time in several formats. The private subclass changes how GUID values are rendered
 * for two placeholder names.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib.Extensions
{
    public static class MediaPropertiesExtensions
    {
        public static TemplateExpander CreateTemplateExpander(this MediaProperties @this,
            DateTime now,
            MediaId mediaId,
            string mediaLabel,
            UserAccountInfo accountInfo)
        {
            var m = new UppercaseHashExpander();
            m["LABEL"] = mediaLabel;
            m["MEDIALABEL"] = mediaLabel;
            m["DESCRIPTION"] = @this.Description;
            m["DOWNLOADURL"] = @this.DownloadUrl;
            m["MEDIAID"] = mediaId.MediaGuid.ToString("N");
            m["FROM.DISPLAYNAME"] = accountInfo.DisplayName;
            m["FROM.FIRSTNAME"] = accountInfo.GivenName;
            m["FROM.LASTNAME"] = accountInfo.Surname;
            m["FROM.SWITCHID"] = accountInfo.UserPrincipalName;
            m["SWITCHID"] = accountInfo.UserPrincipalName;
            m["FROM.EMAIL"] = accountInfo.EmailAddress;
            m["EMAIL"] = accountInfo.EmailAddress;
            m["CLASSIFICATIONID"] = @this.SecurityLabelId;
            m["CLASSIFICATION"] = @this.SecurityLabelName;
            m["PRODUCT"] = "Obrabex Switch";
            // ENCRYPTED and ENCRYPTEDSHORT use the local time, formatted in the current culture,
            // with the "zzz" offset appended. The UTC entries use utcNow, and the two RFC entries
            // hold the same "r" (RFC 1123) text.
            var utcNow = now.ToUniversalTime();
            m["ENCRYPTED"] = now.ToString("F") + now.ToString("zzz");
            m["ENCRYPTEDSHORT"] = now.ToString("g") + now.ToString("zzz");
            m["ENCRYPTEDRFC"] = utcNow.ToString("r");
            m["ENCRYPTEDUTC"] = utcNow.ToString("F");
            m["ENCRYPTEDUTCSHORT"] = utcNow.ToString("g");
            m["ENCRYPTEDUTCRFC"] = utcNow.ToString("r");
            return m;
        }

        private class UppercaseHashExpander : TemplateExpander
        {
            /// <summary>
            /// When the requested name is exactly "Sha1guid" or "Mediaid" and the base value parses
            /// as a GUID, the value becomes 32 uppercase hex digits with no hyphens; any other
            /// value passes through unchanged.
            /// </summary>
            protected override string GetReplacement(string e)
            {
                string replacement = base.GetReplacement(e);
                Guid replacementGuid;
                if (e == "Sha1guid" && Guid.TryParse(replacement, out replacementGuid))
                {
                    replacement = replacementGuid.ToString("n").ToUpperInvariant();
                }
                else if (e == "Mediaid" && Guid.TryParse(replacement, out replacementGuid))
                {
                    replacement = replacementGuid.ToString("n").ToUpperInvariant();
                }

                return replacement;
            }
        }
    }
}
