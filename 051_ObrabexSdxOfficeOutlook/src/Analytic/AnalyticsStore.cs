using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.SessionManagement.Analytics;
using Obrabex.Libraries.SessionManagement.Requires;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Analytic.Id;
using System.IO;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System;

namespace Obrabex.Sdx.Office.Outlook.Analytic
{
    /// <summary>
    /// Stores Analytics
    /// </summary>
    internal interface IAnalyticsStore
    {
        /// <summary>
        /// Stores an Analytic
        /// </summary>
        void Store(AnalyticJourneyId analyticsEventId, params object[] values);

        /// <summary>
        /// Attaches or removes the upload listener according to the audit policy.
        /// </summary>
        void HandleAnalyticsUploading(Action<Stream> uploadCallback);

        /// <summary>
        /// Provides a Trace Source from which Analytics can be stored.
        /// </summary>
        ITraceSource<AnalyticJourneyId> Tracer { get; }
    }

    /// <summary>
    /// Stores an Analytic
    /// </summary>
    internal sealed class AnalyticsStore : IAnalyticsStore
    {
        private readonly IAnalyticsFactory _analyticsFactory;
        private readonly IRequireThreatProtectionPolicy _threatProtection;

        /// <summary>
        /// Creates an instance of <see cref="AnalyticsStore"/>
        /// </summary>
        public AnalyticsStore(IAnalyticsFactory analyticsFactory, IRequireThreatProtectionPolicy threatProtection)
        {
            _analyticsFactory       = analyticsFactory;
            _threatProtection       = threatProtection;
        }

        /// <summary>
        /// Stores an Analytic
        /// </summary>
        public void Store(AnalyticJourneyId analyticsEventId, params object[] values)
        {
            // The trace source is fetched from the factory on every call rather than cached here,
            // so it follows the current policy.
            _analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>().Trace(analyticsEventId, values);
        }
        /// <summary>
        /// Attaches or removes the upload listener according to the audit policy.
        /// </summary>
        public void HandleAnalyticsUploading(Action<Stream> uploadCallback)
        {
            // Activity logs are only uploaded when the audit policy asks for it
            if (_threatProtection.ProvideThreatProtection().AuditOptions.HasFlag(RbpAuditOptions.UploadActivityLogs))
            {
                // The upload listener is attached to the same trace source that Store writes to,
                // so stored analytics reach the callback.
                ObrabexTraceSource.AppendListenerToSource(_analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>(), uploadCallback);
            }
            else
            {
                // Removing the listener here means a policy change that drops UploadActivityLogs
                // stops uploads on the next call.
                ObrabexTraceSource.RemoveListenerFromSource(_analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>());
            }
        }

        /// <summary>
        /// Provides a Trace Source from which Analytics can be stored.
        /// </summary>
        public ITraceSource<AnalyticJourneyId> Tracer => _analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>();
    }
}
