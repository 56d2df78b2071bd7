using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics
{
    /// <summary>Diagnostic information provider interface</summary>
    public interface IDiagnosticInformationProvider<TModel> where TModel : class
    {
        /// <summary>
        /// Gets the data from a diagnostic information provider.
        /// </summary>
        /// <returns>The data from a diagnostic information provider.</returns>
        Result<TModel> GetData();
    }
}
