/*
 * Pairs an email identifier with its opinion ids; the store replaces a container rather than
 * changing it.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores.Data
{
    /// <summary>Opinion Id properties based on email.</summary>
    internal sealed class OpinionContainer
    {
        /// <summary>
        /// Keeps the sequence passed in without copying it.
        /// </summary>
        public OpinionContainer(string emailIdentifier, IEnumerable<string> opinionIds)
        {
            EmailIdentifier = emailIdentifier;
            OpinionIds = opinionIds;
        }
        public string EmailIdentifier { get; }
        public IEnumerable<string> OpinionIds { get; }
    }
}
