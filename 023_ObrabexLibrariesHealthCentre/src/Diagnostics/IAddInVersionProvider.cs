using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
/// Supplies the add-in's own version for the report.
/// </summary>
public interface IAddInVersionProvider
{
    /// <summary>
    /// Gets version of add-in from file information.
    /// </summary>
    /// <returns>Add-In version.</returns>
    Version GetAddInVersion();
}
