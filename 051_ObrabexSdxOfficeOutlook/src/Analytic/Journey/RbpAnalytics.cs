/*
 * Opinion context id plus the list of RBP calls made for it, in the order they were added.
 * Instances come only from FromId.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal class RbpAnalytics : IRbpAnalytics
    {
        public string OpinionContextId { get; }

        /// <summary>
        /// Grows through AddRbpCall with no removal; a retried call shows up as another entry.
        /// </summary>
        public IList<IRbpCallAnalytics> RbpCalls { get; } = new List<IRbpCallAnalytics>();

        private RbpAnalytics(string opinionContextId)
        {
            OpinionContextId = opinionContextId;
        }

        public void AddRbpCall(RbpCallAnalytics rbpCallAnalytics)
        {
            RbpCalls.Add(rbpCallAnalytics);
        }

        public static RbpAnalytics FromId(string opinionContextId)
        {
            return new RbpAnalytics(opinionContextId);
        }
    }
}
