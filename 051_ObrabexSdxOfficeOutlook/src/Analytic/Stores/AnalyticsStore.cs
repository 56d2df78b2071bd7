/*
 * Base for analytics stores, where each subclass's Category selects the policy-based trace source
 * the factory returns. Every member asks the factory for that source again rather than caching it.
 * Store traces a journey event id with its values. HandleAnalyticsUploading gives the LogzIo
 * listener an upload callback when the threat protection policy's audit options are active, and
 * removes that listener from the source otherwise. AddHostToOptions sets the LogHost flag on the
 * shared readable and LogzIo listeners.
 */
using Obrabex.Libraries.SessionManagement.Analytics;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Analytic.Id;
using Obrabex.Sdx.Server.Utilities;
using System;
using System.Linq;
using CommonDiagnostics = Obrabex.Common.Diagnostics;
using CommonData = Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Stores
{
    internal abstract class AnalyticsStore : IAnalyticsStore
    {
        private readonly IAnalyticsFactory _analyticsFactory;
        private readonly IRequireThreatProtectionPolicy _threatProtection;
        /// <summary>
        /// Subclasses fix this to one Category value; it decides which trace source every member
        /// works on.
        /// </summary>
        public abstract string Category { get; set; }

        public AnalyticsStore(IAnalyticsFactory analyticsFactory, IRequireThreatProtectionPolicy threatProtection)
        {
            _analyticsFactory = analyticsFactory;
            _threatProtection = threatProtection;
        }

        public void Store(AnalyticJourneyId analyticsEventId, params object[] values)
        {
            _analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>(Category).Trace(analyticsEventId, values);
        }

        public void HandleAnalyticsUploading(Action<System.IO.Stream> uploadCallback)
        {
            // Only the first LogzIo listener is handled, and the result is null when the source
            // has none.
            var logzIoTraceListener = _analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>(Category).Listeners().OfType<CommonDiagnostics.LogzIoTraceListener>().FirstOrDefault();
            if (_threatProtection.ProvideThreatProtection().AuditOptions.HasFlag(CommonData.ClientPolicies.RbpAuditOptions.Active))
            {
                logzIoTraceListener?.SetUploadCallback(uploadCallback);
            }
            else if(logzIoTraceListener != null)
            {
                _analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>(Category).RemoveListener(logzIoTraceListener);
            }
        }

        public CommonDiagnostics.ITraceSource<AnalyticJourneyId> Tracer => _analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>(Category);

        public void AddHostToOptions()
        {
            var listeners = _analyticsFactory.ProvidePolicyBasedAnalytics<AnalyticJourneyId>(Category).Listeners();
            // The OR keeps any options already set on each listener and only adds LogHost.
            listeners.OfType<CommonDiagnostics.SharedReadableTraceListener>().ForEach(listener => listener.ExtraOptions |= CommonDiagnostics.ReadableTraceOutputOptions.LogHost);
            listeners.OfType<CommonDiagnostics.LogzIoTraceListener>().ForEach(listener => listener.ExtraOptions |= CommonDiagnostics.ReadableTraceOutputOptions.LogHost);
        }
    }
}
