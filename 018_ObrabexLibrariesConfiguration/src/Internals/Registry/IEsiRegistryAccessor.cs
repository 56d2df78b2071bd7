/*
 * Reads typed registry values by name, with the type parameter selecting the hive; Result carries
 * faults and Maybe marks absence.
 */
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration.Internals.Registry
{
    internal interface IEsiRegistryAccessor<TSettings>
    {
        Result<Maybe<bool>> GetBool(string settingName);
        Result<Maybe<int>> GetInt(string settingName);
        Result<Maybe<string>> GetString(string settingName);
        Result<Maybe<uint>> GetUint(string settingName);
    }
}
