using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys;

/// <summary>
///     Factory for resiliency keys.
/// </summary>
public interface IResiliencyKeyFactory
{
    /// <summary>
    ///     Gets an instance of a resiliency key.
    /// </summary>
    /// <param name="hive">Registry hive.</param>
    /// <param name="path">Path to key within Registry Hive.</param>
    /// <param name="name">Name of key.</param>
    /// <param name="kind">Kind of key.</param>
    /// <param name="data">Key data.</param>
    Result<ResiliencyKey> GetResiliencyKey(
        RegHive hive,
        string path,
        string name,
        RegValueKind kind,
        object data);
}
