/*
 * Stores values under a journey id, passes a Stream to a caller-supplied upload callback, and
 * exposes a tracer keyed by the same journey id type.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Analytic.Id;
using System;
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Stores
{
    internal interface IAnalyticsStore
    {
        void Store(AnalyticJourneyId analyticsEventId, params object[] values);

        void HandleAnalyticsUploading(Action<Stream> uploadCallback);

        ITraceSource<AnalyticJourneyId> Tracer { get; }

        void AddHostToOptions();
    }
}
