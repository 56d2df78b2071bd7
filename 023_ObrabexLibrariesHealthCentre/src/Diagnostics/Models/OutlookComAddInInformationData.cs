/*
 * Report section splitting Outlook COM add-ins into enabled and disabled lists.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class OutlookComAddInInformationData
    {
        internal OutlookComAddInInformationData(
            IEnumerable<OutlookComAddInData> enabledComAddIns,
            IEnumerable<OutlookComAddInData> disabledComAddIns)
        {
            // Unlike the other sections, the sequences are kept as passed rather than copied, so a
            // lazy query is re-run on each read; only null is refused.
            EnabledComAddIns = enabledComAddIns
                ?? throw new ArgumentNullException(nameof(enabledComAddIns));

            DisabledComAddIns = disabledComAddIns
                ?? throw new ArgumentNullException(nameof(disabledComAddIns));
        }

        public IEnumerable<OutlookComAddInData> EnabledComAddIns { get; }

        public IEnumerable<OutlookComAddInData> DisabledComAddIns { get; }
    }
}
