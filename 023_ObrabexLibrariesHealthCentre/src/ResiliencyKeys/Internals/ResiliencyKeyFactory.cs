using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys.Internals
{
    internal sealed class ResiliencyKeyFactory : IResiliencyKeyFactory
    {
        /// <summary>
        /// A value without a name or data cannot be reported, so it gives a ValidationFault.
        /// </summary>
        public Result<ResiliencyKey> GetResiliencyKey(RegHive hive, string path, string name, RegValueKind kind, object data)
        {
            if (string.IsNullOrEmpty(name) || data is null)
            {
                return new ValidationFault(FaultSource.Create(),
                    $@"Resiliency value=[{hive}\{path}\{name}] has no name or no data.");
            }

            return new ResiliencyKey(new ResiliencyKeyLocation(hive, path), name, kind, data);
        }
    }
}
