using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    public static class PropertyAccessorExtensions
    {
        /// <remarks>PR_INTERNET_MESSAGE_ID - http://msdn.microsoft.com/en-us/library/office/cc842299.aspx. </remarks>
        // This is property id is used in the ingestion query in the client.
        internal const string MESSAGE_IDENTIFIER = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/Switch-MessageId";

        // Since the Switch-OpinionContextId column is getting removed from the Index, we need to handle this here while we move to X-$Rbp-Opinion 
        // Until this actually gets removed we will have to send in both.
        private const string X_RBP_OPINION = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-c000-000000000046}/X-$Rbp-Opinion";

        // This provides the superior opinion id
        private const string OPINION_CONTEXT_ID = "http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/opinioncontextid";
        
        private const string OPINIONS = "http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/opinions";

        // ReSharper disable InconsistentNaming

        /// <summary>Get the CapturedMatches for a message.</summary>
        public static string GetCapturedMatches(this PropertyAccessor propertyAccessor)
        {
            // https://msdn.microsoft.com/en-gb/library/office/ee219023.aspx "OLK/CapturedMatches" from Microsoft.Exchange.InfoWorker.Common.MessageClassification.MessageClassificationProperties
            const string CAPTURED_MATCHES = "http://schemas.microsoft.com/mapi/proptag/0x7D24001E";
            // A property that is missing or cannot be read gives null rather than an exception.
            return propertyAccessor.GetPropertyOrNone<string>(CAPTURED_MATCHES).ValueOrDefault(() => null);
        }

        /// <summary>Keywords property of email.</summary>
        public static IEnumerable<string> GetKeywords(this PropertyAccessor propertyAccessor)
        {
            try
            {
                // Any failure while reading keywords is swallowed and gives null.
                return Outlook.SecureMail.StoreInMapi<string[]>.RetrieveItems(propertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D26001E");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>For a message it returns the ID of the message to which the message is a reply</summary>
        public static string GetInReplyTo(this PropertyAccessor propertyAccessor)
        {
            const string IN_REPLY_TO_ID = "http://schemas.microsoft.com/mapi/proptag/0x1042001F";
            return propertyAccessor.GetPropertyOrNone<string>(IN_REPLY_TO_ID).ValueOrDefault(() => null);
        }

        /// <summary>PR_INTERNET_MESSAGE_ID property of message. http://msdn.microsoft.com/en-us/library/cc765775.aspx</summary>
        public static string GetInternetMessageId(this PropertyAccessor propertyAccessor)
        {
            const string INTERNET_MESSAGE_ID = "http://schemas.microsoft.com/mapi/proptag/0x1035001E";
            return propertyAccessor.GetPropertyOrNone<string>(INTERNET_MESSAGE_ID).ValueOrDefault(() => null);
        }

        /// <summary>
        /// For a message this returns the Id array of the messages which are reformatted or replied by the message.
        /// In Message Object: Represent the Id array of the message to which the message is a reply and also lists all messages in the thread.
        /// This is used to build the MIME (Multipurpose Internet Mail Extensions) References field.
        /// "Later references are appended to initial references." PR_INTERNET_REFERENCES "http://msdn.microsoft.com/en-us/library/ee223280.aspx"
        /// </summary>
        public static IEnumerable<string> GetInternetReferences(this PropertyAccessor propertyAccessor)
        {
            const string INTERNET_REFERENCES = "http://schemas.microsoft.com/mapi/proptag/0x1039001F";
            return propertyAccessor.GetPropertyOrNone<string>(INTERNET_REFERENCES)
                .Map(refs =>
                {
                    if (string.IsNullOrEmpty(refs))
                    {
                        return null;
                    }
                    // References are separated by spaces. Empty entries are dropped, so "<a>  <b>"
                    // gives ["<a>", "<b>"]. A missing or empty value gives null.
                    return refs.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                }, () => null);
        }

        /// <summary>
        /// PidTagTransportMessageHeaders https://msdn.microsoft.com/en-us/library/ee178752.aspx
        /// Contains header MIME information of the original message received by the recipient before any processing is performed.
        /// </summary>
        public static string GetMailHeader(this PropertyAccessor propertyAccessor)
        {
            const string TRANSPORT_MESSAGE_HEADER = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
            return propertyAccessor.GetPropertyOrNone<string>(TRANSPORT_MESSAGE_HEADER).ValueOrDefault(() => null);
        }

        /// <summary>Gets the opinion context id for the message based on precedence. The latest takes precedence.</summary>
        public static Guid? GetOpinionContextId(this PropertyAccessor propertyAccessor) => 
            propertyAccessor.GetPropertyOrNone<string>(X_RBP_OPINION)
            .Coalesce(() => propertyAccessor.GetPropertyOrNone<string>(OPINION_CONTEXT_ID))
            .Coalesce(() => propertyAccessor.GetPropertyOrNone<string>(MESSAGE_IDENTIFIER))
            .Map(id => (Guid?) Guid.Parse(FixMalformedOpinionContextId(id)), () => default(Guid?));

        /// <summary>Sets the opinion Id for the message based on precedence. The latest takes precedence.</summary>
        public static void SetOpinionContextId(this PropertyAccessor pa, Guid id)
        {
            // All three properties are written with the same value, so readers of any one of them
            // see the same id. The "N" format is 32 hex digits with no hyphens.
            pa.SetProperty(MESSAGE_IDENTIFIER, id.ToString("N"));
            pa.SetProperty(OPINION_CONTEXT_ID, id.ToString("N"));
            pa.SetProperty(X_RBP_OPINION, id.ToString("N"));
        }

        /// <summary>
        /// A missing property gives null. A property that is present but empty gives an empty
        /// array, so callers can tell the two cases apart.
        /// </summary>
        public static IEnumerable<string> GetOpinionIds(this PropertyAccessor propertyAccessor) => 
            propertyAccessor.GetPropertyOrNone<string[]>(OPINIONS).Map(x => x ?? Array.Empty<string>() , () => null);

        public static void SetOpinions(this PropertyAccessor pa, IEnumerable<string> opinions)
        {
            // Throws if opinions is null, because ToArray runs on it.
            pa.SetProperty(OPINIONS, opinions.ToArray());
        }


        public static string GetOriginatorSimpleDisplayName(this PropertyAccessor propertyAccessor)
        {
            const string ORIGINATOR_SIMPLE_DISPLAYNAME = "http://schemas.microsoft.com/mapi/proptag/0x405E001F";
            return propertyAccessor.GetPropertyOrNone<string>(ORIGINATOR_SIMPLE_DISPLAYNAME).ValueOrDefault(() => null);
        }

        /// <summary>Display names of message class tags that have been applied on the file.</summary>
        /// <remarks>See https://msdn.microsoft.com/en-us/library/office/ee219023.aspx</remarks>
        public static IEnumerable<string> GetTags(this PropertyAccessor propertyAccessor)
        {
            const string OUTLOOK_DISPLAY_TAGS = "http://schemas.microsoft.com/mapi/proptag/0x7D22001E";
            const string MESSAGE_CLASS = "http://schemas.microsoft.com/mapi/proptag/0x7C00001E";
            const string MAIL_LABELS = "http://schemas.microsoft.com/mapi/proptag/0x7D25001E";

            // The display tags are used first. The message-class values are used only when there
            // are no display tags.
            var tags = Outlook.SecureMail.StoreInMapi<string[]>.RetrieveItems(propertyAccessor, OUTLOOK_DISPLAY_TAGS);

            if (tags == null || tags.Length == 0)
            {
                tags = Outlook.SecureMail.StoreInMapi<string[]>.RetrieveItems(propertyAccessor, MESSAGE_CLASS);
            }

            var items = new List<string>();

            if (tags != null)
            {
                // Sensitive tags are left out. MAPI labels are added afterwards without this
                // filter.
                items = tags.Where(x => !ActiveDEMHelper.IsTagSensitive(x)).ToList();
            }

            // https://msdn.microsoft.com/en-us/library/office/ee219217.aspx - [MS-OXOMSG].pdf 2.2.3.2.1.1 PidTagMapiLabels Structure
            var mapiItems = Outlook.SecureMail.StoreInMapi<string[]>.RetrieveItems(propertyAccessor, MAIL_LABELS);
            if (mapiItems != null)
            {
                items.AddRange(mapiItems);
            }

            // The result is never null; with no tags and no labels it is an empty list.
            return items;
        }

        // ReSharper restore InconsistentNaming

        #region Private Helpers

        private static Maybe<T> GetPropertyOrNone<T>(this PropertyAccessor propertyAccessor, string schemaName) where T : class
        {
            try
            {
                // The as cast turns a value of another type into null. The helper depends on Maybe
                // converting that null into None, so that Coalesce in GetOpinionContextId can fall
                // through to the next property.
                return propertyAccessor.GetProperty(schemaName) as T;
            }
            catch
            {
                return Maybe<T>.None();
            }
        }

        private static string FixMalformedOpinionContextId(string contextId)
        {
            //Very specifically fixes X-$Rbp-Opinion currently malformed to:  
            //:id="29b6b837-5f37-4f00-b55c-1f99b0e65d2d"
            const string colonIdEqualsString = ": id=";
            const string colonIdEqualsNoSpaceString = ":id=";
            const string doubleQuoteString = "\"";

            // Only values that start with ": id=" or ":id=" are changed. For example, ": id=\"abc\"" gives
            // abc, the text between the first pair of quotes. Splitting on the quote character
            // needs at least one quote, or the [1] index throws.
            if (contextId.StartsWith(colonIdEqualsString, StringComparison.InvariantCultureIgnoreCase)
                || contextId.StartsWith(colonIdEqualsNoSpaceString, StringComparison.InvariantCultureIgnoreCase))
            {
                return contextId.Split(doubleQuoteString.ToCharArray())[1];
            }

            return contextId;
        }

        #endregion
    }
}
