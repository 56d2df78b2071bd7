/*
 * Read-only view of the protect group; ProtectIsEnabled comes from Features.Protect and defaults
 * to true.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IProtectSettings
    {
        ConfigurationSetting<bool> ProtectIsEnabled { get; }
    }
}
