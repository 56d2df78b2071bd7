/*
 * Lists mail, contact and calendar extensions and checks file names against them.
 * SupportedCapabilities is None, so a request with any capability flag set is rejected.
 */
#pragma warning disable 1591

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class MailAsposeExtensions
    {
        public const string Msg = "msg";
        public const string Eml = "eml";
        public const string Vcf = "vcf";
        public const string VCard = "vcard";
        public const string Ics = "ics";

        public const Capabilities SupportedCapabilities = Capabilities.None;

        /// <summary>
        /// For example, "invite.ics" with Capabilities.None returns true, while any other flag
        /// gives false.
        /// </summary>
        public static bool IsSupported(string filename, Capabilities capabilities)
        {
            var ext = Utils.GetLowercaseExtension(filename).Trim('.');
            return (ext == Msg || ext == Eml || ext == Vcf || ext == VCard || ext == Ics) && (capabilities & ~SupportedCapabilities) == 0;
        }
    }
}
