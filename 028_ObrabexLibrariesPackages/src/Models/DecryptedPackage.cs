/*
 * Holds what is shown for an opened package: sender and recipients, plain and HTML bodies,
 * subject, attachments, media identity and label, plus flags for integrity, encryption and file
 * extraction.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Mail;
namespace Obrabex.Libraries.Packages.Models
{
    public class DecryptedPackage
    {
        public MimeAddress Sender { get; set; }
        /// <summary>
        /// The recipient arrays and the attachment list default to empty rather than null, so they
        /// can be enumerated before anything is assigned.
        /// </summary>
        public MimeAddress[] ToRecipients { get; set; } = new MimeAddress[0];
        public MimeAddress[] CcRecipients { get; set; } = new MimeAddress[0];
        public string HtmlBody { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
        public string MediaLabel { get; set; }
        public string Tags { get; set; }
        public IEnumerable<DecryptedAttachment> Attachments { get; set; } = new List<DecryptedAttachment>();
        public string AttachmentId { get; set; }
        public DateTime CreatedTime { get; set; }
        public MediaId MediaId { get; set; }
        public bool IntegrityVerified { get; set; }
        public string Classification { get; set; }
        
        public bool CanExtractFiles { get; set; }
        public bool Encrypted { get; set; }
        
    }
}
