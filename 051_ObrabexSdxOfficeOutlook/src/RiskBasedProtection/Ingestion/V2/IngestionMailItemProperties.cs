/*
 * Carries a fixed set of mail item values from one stage to another. All ten values are set once
 * in the constructor and exposed through getter-only properties.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    /// <summary>
    /// Used to hold properties determined by V1 Ingestion, that are applicable to V2
    /// </summary>
    public class IngestionMailItemProperties
    {
        /// <summary>
        /// No argument is checked, so any member may be null. The sequences are kept as the
        /// references passed in, so a lazy sequence is evaluated again each time it is enumerated.
        /// </summary>
        public IngestionMailItemProperties(
            string capturedMatches,
            string inReplyToId,
            string internetMessageId,
            IEnumerable<string> internetReferences,
            IEnumerable<string> keywords,
            string mailHeader,
            IEnumerable<string> opinionIds,
            string opinionContextId,
            string originatorSimpleDisplayName,
            IEnumerable<string> tags)
        {
            CapturedMatches = capturedMatches;
            InReplyToId = inReplyToId;
            InternetMessageId = internetMessageId;
            InternetReferences = internetReferences;
            Keywords = keywords;
            MailHeader = mailHeader;
            OpinionIds = opinionIds;
            OpinionContextId = opinionContextId;
            OriginatorSimpleDisplayName = originatorSimpleDisplayName;
            Tags = tags;
        }

        public string CapturedMatches { get; }
        public string InReplyToId { get; }
        public string InternetMessageId { get; }
        public IEnumerable<string> InternetReferences { get; }
        public IEnumerable<string> Keywords { get; }
        public string MailHeader { get; }
        public IEnumerable<string> OpinionIds { get; }
        /// <summary>
        /// Held as a string, while PropertyAccessorExtensions.GetOpinionContextId returns a Guid?.
        /// </summary>
        public string OpinionContextId { get; }
        public string OriginatorSimpleDisplayName { get; }
        public IEnumerable<string> Tags { get; }
    }
}
