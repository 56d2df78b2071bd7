/*
 * Converts a policy note from the server into the preview pane's note type, passing its HTML body
 * through MIME parsing and HTML sanitizing, and checks an answer against the note's validation
 * pattern.
 */
using Obrabex.ControlLibraries.PreviewPane.ViewModels;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.Mail;

using MimePolicyNote = Obrabex.Sdx.ClientServer.CSLib.cp.v1.PolicyNote;
namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
    public static class ModelExtensions
    {
        public static SdxPolicyNote ConvertToSdxPoliyNote(this MimePolicyNote policyNote)
        {
            var note = new SdxPolicyNote
            {
                AcceptText = policyNote.AcceptText,
                DenyText = policyNote.DenyText,
                Question = policyNote.Question,
                IsQuestion = policyNote.IsQuestion,
                IdWithoutCookie = policyNote.IdWithoutCookie,
                ValidationPattern = policyNote.ValidationPattern,
                ValidationHint = policyNote.ValidationHint,
                Title = policyNote.Title
            };

            // Normalizes line endings to CRLF: "a\r\nb" and "a\nb" both become "a\r\nb", and a
            // lone "\r" is dropped.
            var htmlBody = policyNote.BodyHtml.Replace("\r", "").Replace("\n", "\r\n");
            // Encoded as UTF-8 with no byte order mark and no exception on invalid characters,
            // then parsed as a MIME message for the sanitizer.
            var message = new MimeMessage(new MemoryStream(new UTF8Encoding(false, false).GetBytes(htmlBody)), true, true);

            var sanitizer = new HtmlSanitizer();

            Encoding encoding;

            htmlBody = sanitizer.Sanitize(message, "data:", "data:", HtmlSanitizerOptions.RemoveRemoteImages, out encoding);

            htmlBody = HtmlWebBrowserServices.FixDocumentType(htmlBody);

            note.BodyHtml = htmlBody;

            return note;
        }

        public static bool IsAnswerAcceptable(this SdxPolicyNote policyNote)
        {
            if (!string.IsNullOrEmpty(policyNote.ValidationPattern))
            {
                // A null answer is tested as empty, and IsMatch succeeds on a match anywhere
                // unless the pattern is anchored; a null or empty pattern accepts any answer.
                return Regex.IsMatch(policyNote.Answer ?? "", policyNote.ValidationPattern);
            }
            return true;
        }
    }
}
