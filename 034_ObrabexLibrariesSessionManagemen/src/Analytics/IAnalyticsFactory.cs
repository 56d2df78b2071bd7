namespace Obrabex.Libraries.SessionManagement.Analytics
{
    using System;
    using Common.Diagnostics;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    /// <summary>
    /// AnalyticsFactory to interact with the core RBP enforcement engine for capturing analytic events.
    /// </summary>
    public interface IAnalyticsFactory
    {
        /// <summary>
        /// Provides an in project tracer for DesktopSecure, Outlook.
        /// </summary>
        /// <param name="analyticsCategory">string representation of a category.</param>
        /// <typeparam name="T">Enum of events in type T.</typeparam>
        ITraceSource<T> ProvidePolicyBasedAnalytics<T>(string analyticsCategory)
            where T : struct;
    }
}
