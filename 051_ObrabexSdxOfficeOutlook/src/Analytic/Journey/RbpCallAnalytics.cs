/*
 * Result of one RBP opinion call: either a success carrying opinion id, tags and risk level, or a
 * failure carrying a reason and possibly an exception. Each result records the elapsed time.
 */
using System;
using System.Collections.Generic;
using Obrabex.ControlLibraries.FileTransferMonitor.Annotations;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal class RbpCallAnalytics : IRbpCallAnalytics
    {
        /// <summary>
        /// Only reachable through FromRbpResponse, and the only path that sets Succeeded to true.
        /// </summary>
        private RbpCallAnalytics(string opinionId, ICollection<OpinionTag> responseTags, OpinionRiskLevel responseRiskLevel, long elapsed)
        {
            Succeeded = true;
            Elapsed = elapsed;
            OpinionId = opinionId;
            Tags = responseTags;
            RiskLevel = responseRiskLevel;
        }

        /// <summary>
        /// Used by the failure factories. Succeeded defaults to false, so a bare instance counts as
        /// a failure.
        /// </summary>
        public RbpCallAnalytics(){}

        public OpinionRiskLevel RiskLevel { get; set; }
        public ICollection<OpinionTag> Tags { get; set; }
        public long Elapsed { get; set; }
        public bool Succeeded { get; set; }
        public string OpinionId { get; set; }
        public string FailureReason { get; set; }
        [CanBeNull]
        public Exception Exception { get; set; }

        /// <summary>
        /// Copies the opinion id, tags and risk level from the response; the failure fields stay
        /// null.
        /// </summary>
        public static RbpCallAnalytics FromRbpResponse(GetOpinionResponse response, long elapsed)
        {
            return new RbpCallAnalytics(response.OpinionId, response.Tags, response.RiskLevel, elapsed);
        }

        /// <summary>
        /// The exception message becomes the FailureReason, and the exception itself is kept as
        /// well.
        /// </summary>
        public static RbpCallAnalytics FromException(Exception ex, long elapsed)
        {
            return new RbpCallAnalytics()
            {
                Exception = ex,
                Elapsed = elapsed,
                FailureReason = ex.Message,
                Succeeded = false
            };
        }

        /// <summary>
        /// A failure that has no exception, which is why Exception is marked CanBeNull.
        /// </summary>
        public static RbpCallAnalytics FromReason(string failureReason, long elapsed)
        {
            return new RbpCallAnalytics()
            {
                Elapsed = elapsed,
                FailureReason = failureReason,
                Succeeded = false
            };
        }
    }
}
