/*
 * Mutable holder for a journey id, value array and text.
 */
using System;

namespace Obrabex.Libraries.SwitchPackager.Completors
{
    public class JourneyAnalytics
    {
        public Guid JourneyId { get; set; }
        public object[] Values { get; set; }
        public string Text { get; set; }
    }
}
