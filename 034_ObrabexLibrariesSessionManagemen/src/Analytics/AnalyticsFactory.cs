/*
 * Hands out analytics trace sources for each category, but builds one only when the shared
 * ThreatProtection policy has RbpDataEvents set. Built sources are cached until the policy's audit
 * options change. ProvidePolicyBasedAnalytics checks the cache and the flag, CreateTracer rebuilds
 * entries and records the options it used, and any exception yields the null trace source.
 */
using System.Diagnostics;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Trace = System.Diagnostics.Trace;

namespace Obrabex.Libraries.SessionManagement.Analytics
{
    using System;
    using System.Collections.Generic;

    internal sealed class AnalyticsFactory : IAnalyticsFactory
    {
        private readonly ITraceFactory _traceFactory;
        /// <summary>
        /// Cache keyed by category; CreateTracer clears all of it when the audit options change.
        /// </summary>
        private readonly IDictionary<string, ITraceSource> _analyticsTraces = new Dictionary<string, ITraceSource>();

        private RbpAuditOptions _auditOptions;

        /// <summary>
        /// Static, so every instance reads the same policy, and replacing it changes what the next
        /// call sees.
        /// </summary>
        public static ThreatProtection ThreatProtection { get; set; } = new ThreatProtection();

        public bool AuditOptionsDifferFromCached(ThreatProtection tp)
        {
            return _auditOptions != tp.AuditOptions;
        }

        public AnalyticsFactory(ITraceFactory traceFactory)
        {
            _traceFactory = traceFactory;
        }

        public ITraceSource<T> ProvidePolicyBasedAnalytics<T>(string analyticsCategory)
            where T : struct
        {
            try
            {
                // A cache hit needs unchanged options. A category first built for another T fails
                // the cast below and returns the null source.
                if (AuditOptionsDifferFromCached(AnalyticsFactory.ThreatProtection) || !_analyticsTraces.TryGetValue(analyticsCategory, out var tracer))
                {
                    if(AnalyticsFactory.ThreatProtection.AuditOptions.HasFlag(RbpAuditOptions.RbpDataEvents))
                    {
                        return this.CreateTracer<T>(AnalyticsFactory.ThreatProtection, analyticsCategory);
                    }

                    // With RbpDataEvents off, nothing is cached and _auditOptions is left as it
                    // was.
                    return NullTraceSource<T>.Nul;
                }

                return tracer as ITraceSource<T> ?? NullTraceSource<T>.Nul;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Unexpected exception: {e}");
                return NullTraceSource<T>.Nul;
            }
        }

        private ITraceSource<T> CreateTracer<T>(ThreatProtection tpPolicy, string category)
            where T : struct
        {
            // Example: options moving from RbpDataEvents to RbpDataEvents|SessionManagement drop
            // every cached tracer, not just this category.
            if (_auditOptions != tpPolicy.AuditOptions)
            {
                _analyticsTraces.Clear();
            }

            _auditOptions = tpPolicy.AuditOptions;
            if (_analyticsTraces.ContainsKey(category))
            {
                _analyticsTraces.Remove(category);
            }

            // SessionManagement selects Verbose with activity tracing; without it, only
            // Information level is traced.
            if (tpPolicy.AuditOptions.HasFlag(RbpAuditOptions.SessionManagement))
            {
                _analyticsTraces.Add(category, _traceFactory.CreateAnalytics<T>($"Analytic.Outlook.{category}", SourceLevels.Verbose | SourceLevels.ActivityTracing));
            }
            else
            {
                _analyticsTraces.Add(category, _traceFactory.CreateAnalytics<T>($"Analytic.Outlook.{category}", SourceLevels.Information));
            }
            
            return _analyticsTraces[category] as ITraceSource<T> ?? NullTraceSource<T>.Nul;
        }
    }
}
