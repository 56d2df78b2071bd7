/*
 * Supplies the Outlook version to health diagnostics by delegating to
 * Internal.Utilities.GetOutlookVersion.
 */
using Obrabex.Libraries.HealthCentre.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class OutlookVersionProvider : IOutlookVersionProvider
    {
        public Version GetOutlookVersion()
        {
            return Internal.Utilities.GetOutlookVersion();
        }
    }
}
