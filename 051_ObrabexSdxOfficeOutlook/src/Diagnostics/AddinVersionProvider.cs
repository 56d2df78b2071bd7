/*
 * Supplies the add-in version to health diagnostics by delegating to
 * Internal.Utilities.GetAddinVersion.
 */
using Obrabex.Libraries.HealthCentre.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class AddinVersionProvider : IAddInVersionProvider
    {
        public Version GetAddInVersion()
        {
            return Internal.Utilities.GetAddinVersion();
        }
    }
}
