/*
 * Holds MAPI property names as schema URLs, the form Outlook's PropertyAccessor takes for reading
 * or writing properties that the object model does not expose directly.
 */
namespace Obrabex.Sdx.Office.Outlook.Internal.Mapi
{
    internal static class MapiPropertyTags
    {
        /// <summary>
        /// A proptag URL ends in a 32-bit tag: the upper four hex digits are the property id and
        /// the lower four the type, so 0x007D001E is id 0x007D with type 0x001E, an 8-bit string.
        /// </summary>
        public const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";

        public const string PR_ATTACH_METHOD = "http://schemas.microsoft.com/mapi/proptag/0x37050003";

        public const string PR_ATTACH_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x37140003";

        public const string PR_ATTACHMENT_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x7FFD0003";

        /// <summary>
        /// Type 0x001F marks a Unicode string, unlike the 0x001E tags nearby; the type suffix is
        /// part of the name, so changing it addresses a different property.
        /// </summary>
        public const string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

        /// <summary>
        /// The attachment MIME type
        /// </summary>
        public const string PR_ATTACH_MIME_TAG = "http://schemas.microsoft.com/mapi/proptag/0x370E001E";

        /// <summary>
        /// A namespace prefix, not a whole property: a header name is appended after the trailing
        /// slash to address that internet header.
        /// </summary>
        public const string PS_INTERNET_HEADERS = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-c000-000000000046}/";

        public const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        public const string PR_ICON_INDEX = "http://schemas.microsoft.com/mapi/proptag/0x10800003";

        public const string PR_MAX_SUBMIT_MESSAGE_SIZE = "http://schemas.microsoft.com/mapi/proptag/0x666D0003";

        /// <summary>
        /// A named property in the /id/ form, a property set GUID followed by an id and type,
        /// rather than a fixed proptag.
        /// </summary>
        public const string UseTnef = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B";

        public const string PR_LAST_VERB_EXECUTED = "http://schemas.microsoft.com/mapi/proptag/0x10810003";

        /// <summary>
        /// Type 0x0040 marks a time value, as for the client submit time below.
        /// </summary>
        public const string PR_LAST_VERB_EXECUTION_TIME = "http://schemas.microsoft.com/mapi/proptag/0x10820040";

        public const string PR_CONVERSATION_INDEX = "http://schemas.microsoft.com/mapi/proptag/0x00710102";

        public const string PR_IN_REPLY_TO_ID = "http://schemas.microsoft.com/mapi/proptag/0x1042001F";

        public const string PR_INTERNET_REFERENCES = "http://schemas.microsoft.com/mapi/proptag/0x1039001F";

        public const string PR_INTERNET_MESSAGE_ID = "http://schemas.microsoft.com/mapi/proptag/0x1035001E";

        public const string PR_CLIENT_SUBMIT_TIME = "http://schemas.microsoft.com/mapi/proptag/0x00390040";

        public const string PR_ORIGINATOR_SIMPLE_DISP_NAME = "http://schemas.microsoft.com/mapi/proptag/0x405E001F";
    }
}
