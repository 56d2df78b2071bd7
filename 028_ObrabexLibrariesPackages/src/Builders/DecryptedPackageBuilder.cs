/*
 * Fluent builder that turns an opened package into a DecryptedPackage for display. Callers set the
 * open result, data stream, DEM policy and user principal name through the From methods, then call
 * BuildPackage. The open result is always needed; the other three only matter when the root holds
 * a message body. When MessageBody.eml is present, its MIME message is parsed and the HTML is
 * sanitized, given a policy note header and optionally watermarked. Without it, the package is
 * built from container metadata alone, with empty recipient lists.
 */
using Obrabex.Libraries.Packages.Internal;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Mail;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace Obrabex.Libraries.Packages.Builders
{
    internal sealed class DecryptedPackageBuilder
    {
        private OpenPackageResult _packageContext;
        private Stream _dataStream;
        private Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMPolicy _demPolicy;
        private string _upn;
        /// <summary>
        /// BuildPackage replaces this in both branches, so the initial value is never returned.
        /// </summary>
        private DecryptedPackage _package = new DecryptedPackage();

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private DecryptedPackageBuilder()
        {
        }

        public DecryptedPackageBuilder FromContext(OpenPackageResult packageContext)
        {
            _packageContext = packageContext;
            return this;
        }

        public DecryptedPackageBuilder FromDataStream(Stream dataStream)
        {
            _dataStream = dataStream;
            return this;
        }

        public DecryptedPackageBuilder FromDemPolicy(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMPolicy demPolicy)
        {
            _demPolicy = demPolicy;
            return this;
        }

        public DecryptedPackageBuilder FromUpn(string upn)
        {
            _upn = upn;
            return this;
        }

        public DecryptedPackage BuildPackage()
        {
            var messageNode = _packageContext.OpenPackageContext.Container.Root.FindChild("MessageBody.eml");

            if (messageNode != null)
            {
                _package = WithMessage(messageNode); 
            }
            else
            {
                // The sender falls back to "<<Unknown>>" separately for the address and the
                // display name when the creator or that value is null.
                _package = new DecryptedPackage
                {
                    Attachments = AttachmentInformation(),
                    Subject = _packageContext.OpenPackageContext.Description,
                    ToRecipients = new MimeAddress[0],
                    CcRecipients = new MimeAddress[0],
                    Sender = new MimeAddress(_packageContext.OpenPackageContext.CreatedBy?.EmailAddress ?? "<<Unknown>>",  _packageContext.OpenPackageContext.CreatedBy?.DisplayName ?? "<<Unknown>>"),
                    MediaLabel = _packageContext.OpenPackageContext.Container.MediaLabel,
                    CreatedTime = _packageContext.OpenPackageContext.SentAt,
                    IntegrityVerified = _packageContext.OpenPackageContext.IntegrityVerified,
                    CanExtractFiles = _packageContext.OpenPackageContext.CanExtractFiles
                };
            }

            return _package;
        }

        private DecryptedPackage WithMessage(INode message)
        {
            // The message body is read from the stream given to FromDataStream.
            var input = message.FindStream(null).Open(_dataStream, true);
            // Recipients are copied into arrays with ToArray before the MimeMessage is disposed at
            // the end of this block.
            using (var messageInformation = new Sdx.Mail.MimeMessage(input, true, true))
            {
                var sanitizer = new HtmlSanitizer.HtmlSanitizer();

                // The policy note header is built with a flag saying whether the message has an
                // HTML view.
                var policyNotePage = _packageContext.OpenPackageContext.DecryptedHeader(_demPolicy, messageInformation.HasHtmlView, true, new Obrabex.Sdx.ClientServer.CSLib.cp.v1.MediaId(_packageContext.OpenPackageContext.Container.SDXParameters));

                Encoding encoding;
                var htmlBody = sanitizer.Sanitize(messageInformation, "data:", "data:", HtmlSanitizer.HtmlSanitizerOptions.TargetTop, out encoding);
                // The policy note is inserted after sanitizing, so its markup does not pass
                // through the sanitizer; the doctype is then fixed on the combined document.
                htmlBody = Obrabex.Sdx.ClientServer.CommonData.HeaderHelper.InsertHtml(htmlBody, policyNotePage, null);
                htmlBody = HtmlWebBrowserServices.FixDocumentType(htmlBody);

                // Only secure-access packages get a watermark, which carries the user principal
                // name set by FromUpn.
                if (_packageContext.OpenPackageContext.SecureAccess)
                    htmlBody = HtmlWebBrowserServices.AddWatermark(htmlBody, _upn);

                return new DecryptedPackage
                {
                    Body = messageInformation.PlainTextView?.Content,
                    HtmlBody = htmlBody,
                    Sender = new MimeAddress(_packageContext.OpenPackageContext.CreatedBy?.EmailAddress ?? "<<Unknown>>", _packageContext.OpenPackageContext.CreatedBy?.DisplayName ?? "<<Unknown>>"),
                    Subject = _packageContext.OpenPackageContext.Description,
                    ToRecipients = messageInformation.To.ToArray(),
                    CcRecipients = messageInformation.Cc.ToArray(),
                    MediaLabel = _packageContext.OpenPackageContext.Container.MediaLabel,
                    CreatedTime = _packageContext.OpenPackageContext.SentAt,
                    Attachments = AttachmentInformation(),
                    IntegrityVerified = _packageContext.OpenPackageContext.IntegrityVerified,
                    CanExtractFiles = _packageContext.OpenPackageContext.CanExtractFiles
                };
            }
        }

        private IEnumerable<DecryptedAttachment> AttachmentInformation()
        {
            // The message body is excluded by current-culture, case-insensitive name comparison.
            var attachments = _packageContext.OpenPackageContext.Container.Root.Entries
                        .Where(x => x is IFileNode && !x.Name.Equals("MessageBody.eml", System.StringComparison.CurrentCultureIgnoreCase))
                        .Cast<IFileNode>();

            // Because this is an iterator, the container is read only when Attachments is
            // enumerated, which happens after BuildPackage returns and again on every enumeration.
            foreach (var attachment in attachments)
            {
                // A missing uncompressed length becomes 0. Type is the extension with its dot, so
                // "report.pdf" gives ".pdf", and MimeMapping looks up MimeType from the name.
                yield return new DecryptedAttachment
                {
                    FileName = attachment.Name,
                    FileSize = attachment.LengthUncompressed ?? default,
                    Type = Path.GetExtension(attachment.Name),
                    NodeId = attachment.NodeId,
                    MimeType = MimeMapping.GetMimeMapping(attachment.Name)
                };
            }
        }

        /// <summary>
        /// Each call returns a new builder whose fields start unset.
        /// </summary>
        public static DecryptedPackageBuilder Create()
        {
            return new DecryptedPackageBuilder();
        }
    }
}
