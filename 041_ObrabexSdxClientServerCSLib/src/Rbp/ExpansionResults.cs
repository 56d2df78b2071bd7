using Obrabex.Sdx.Rbp.Client.Models;

using System.Collections.Generic;

namespace Obrabex.Sdx.ClientServer.CSLib.Rbp
{
    /// <summary>
    /// Describes the expansion of a policy decision.
    /// </summary>
    public class ExpansionResults
    {
        /// <summary>
        /// The original recipients on the message declaration or policy decision.
        /// </summary>
        public List<Recipient> OriginalRecipients { get; set; } = null!;

        /// <summary>
        /// The recipients after expanding distribution lists and proxied messages.
        /// </summary>
        public List<Recipient> ExpandedRecipients { get; set; } = null!;

        /// <summary>
        /// Count of successful expansions.
        /// </summary>
        public int SuccessCount { get; set; }

        /// <summary>
        /// Expansions that got no usable answer and had no fresh cached fallback.
        /// </summary>
        public int FailedCount { get; set; }

        /// <summary>
        /// Unanswered expansions served from a cache entry younger than the stale period.
        /// </summary>
        public int StaleCount { get; set; }

        /// <summary>
        /// Membership checks recorded as unknown.
        /// </summary>
        public int FailedMemberOfCount { get; set; }
    }
}
