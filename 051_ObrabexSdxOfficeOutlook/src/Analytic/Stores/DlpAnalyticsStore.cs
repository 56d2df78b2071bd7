/*
 * Analytics store whose trace source is chosen by the DLP category, with all behaviour inherited
 * from AnalyticsStore.
 */
using Obrabex.Libraries.SessionManagement.Analytics;
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Stores
{
    internal class DlpAnalyticsStore : AnalyticsStore
    {
        /// <summary>
        /// This name is what the factory uses to choose the trace source.
        /// </summary>
        public override string Category { get; set; } = Analytic.Category.DLP.ToString();

        public DlpAnalyticsStore(IAnalyticsFactory analyticsFactory, IRequireThreatProtectionPolicy threatProtection) : base(analyticsFactory, threatProtection)
        {
        }
    }
}
