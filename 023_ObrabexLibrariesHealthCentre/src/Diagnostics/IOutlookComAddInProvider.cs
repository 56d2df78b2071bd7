using System.Collections.Generic;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Provides the Outlook com add ins.
/// </summary>
public interface IOutlookComAddInProvider
{
    /// <summary>
    ///     Gets the Outlook com add ins.
    /// </summary>
    /// <returns>Outlook com add ins.</returns>
    IEnumerable<OutlookComAddIn> GetOutlookComAddIns();
}
