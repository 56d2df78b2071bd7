using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Registry
{
    /// <summary>
    /// Registry key provider interface.
    /// </summary>
    public interface IRegKeyProvider
    {
        /// <summary>
        /// Opens a registry base key.
        /// </summary>
        /// <param name="hive">Registry hive.</param>
        /// <param name="view">Registry view.</param>
        /// <returns>Regsitry key.</returns>
        Result<IRegKey> OpenBaseKey(RegHive hive, RegView view);
    }
}
