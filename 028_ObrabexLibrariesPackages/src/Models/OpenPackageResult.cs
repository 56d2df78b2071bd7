/*
 * Models passed between the open-package steps. They cover the running state of one open attempt
 * (access outcome, policy notes, offline password, media identity, offline information), the reply
 * to an access request, and a policy note whose acceptance string carries a salted hash of the
 * answer given.
 */
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
namespace Obrabex.Libraries.Packages.Models
{

    public class OpenPackageResult
    {
        public OpenPackageContext OpenPackageContext { get; set; }
        public ValidateAccessRequestResult ValidateAccessRequestResult { get; set; }
        public string[] AcceptedPolicyNotes { get; set; }
        public string[] OfflineAcceptedPolicyNotes { get; set; }
        public bool AttemptAnonymousAccess { get; set; }
        /// <summary>
        /// When this is set, PackageDecrypter.OpenContainer skips the online request and tries
        /// offline access with this password instead.
        /// </summary>
        public Secret OfflinePassword { get; set; }
        public int OfflinePasswordAttempt { get; set; }
        public PolicyNote[] RequiredPolicyNotes { get; set; }
        public IEnumerable<string> RequiredPolicyNoteIds { get; set; }
        public IEnumerable<Restriction> RestrictionList { get; set; }
        public MediaId MediaId { get; set; }
        public string MediaLabel { get; set; }
        public MediaOfflineInformation OfflineInformation { get; set; }
        public RequestAccessResult RequestAccessResult { get; set; }
    }

    public class RequestAccessResult
    {
        public AccessRequestState RequestState { get; set; }
        public string ResponseMessage { get; set; }
        public bool NotifyOnResponse { get; set; }
    }

    public class SdxPolicyNote
    {
        public string AcceptText { get; set; }
        public string DenyText { get; set; }
        public string BodyHtml { get; set; }
        public string Question { get; set; }
        public bool IsQuestion { get; set; }
        public string Answer { get; set; }
        public string IdWithoutCookie { get; set; }
        public string ValidationPattern { get; set; }
        public string ValidationHint { get; set; }
        public string Title { get; set; }
        public AnswerNormalizations Normalizations { get; set; }
        /// <summary>
        /// Input is masked when either the hint or the question text contains an asterisk.
        /// </summary>
        public bool UseSystemPasswordChar => (ValidationHint ?? string.Empty).Contains("*") || (Question ?? string.Empty).Contains("*");
        public string Id { get; set; }
        /// <summary>
        /// Without a question, the note is accepted by its bare Id. Otherwise the result is
        /// Id:salt|hash, where hash is SHA-256 over the UTF-8 Id, a fresh 12-byte random salt and
        /// the normalized answer, in that order. The 12 salt bytes encode to 16 Base64 characters
        /// and the 32-byte hash to 44, and the new salt makes each call's string differ.
        /// </summary>
        public string GetAcceptString()
        {
            if (Question == null)
                return Id;

            string answer = Normalize();
            using (HashAlgorithm hasher = CryptoFactory.CreateSHA256())
            {
                byte[] salt = new byte[12];
                CryptoFactory.Random.GetBytes(salt);
                byte[] bytes = Encoding.UTF8.GetBytes(Id);
                hasher.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
                hasher.TransformBlock(salt, 0, salt.Length, salt, 0);
                byte[] answerBytes = Encoding.UTF8.GetBytes(answer);
                hasher.TransformFinalBlock(answerBytes, 0, answerBytes.Length);
                return $"{Id}:{Convert.ToBase64String(salt)}|{Convert.ToBase64String(hasher.Hash)}";
            }
        }
        /// <summary>
        /// Steps run in a fixed order: upper-casing, then removing non-word characters, then
        /// removing whitespace. \w keeps letters, digits and underscores, so "New York 2!" with
        /// IgnoreCase and IgnoreNonAlpha becomes "NEWYORK2"; once non-word characters are gone, the
        /// whitespace step has nothing left to remove.
        /// </summary>
        private string Normalize()
        {
            string answer = Answer ?? string.Empty;
            if ((Normalizations & AnswerNormalizations.IgnoreCase) == AnswerNormalizations.IgnoreCase)
            {
                answer = answer.ToUpperInvariant();
            }
            if ((Normalizations & AnswerNormalizations.IgnoreNonAlpha) == AnswerNormalizations.IgnoreNonAlpha)
            {
                answer = Regex.Replace(answer, @"[^\w]", "", RegexOptions.CultureInvariant);
            }
            if ((Normalizations & AnswerNormalizations.IgnoreWhitespace) == AnswerNormalizations.IgnoreWhitespace)
            {
                answer = Regex.Replace(answer, @"\s", "", RegexOptions.CultureInvariant);
            }

            return answer;
        }
    }
}
