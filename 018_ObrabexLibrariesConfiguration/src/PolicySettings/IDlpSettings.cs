/*
 * Read-only view of the Dlp settings group, which holds a single boolean setting.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IDlpSettings
    {
        ConfigurationSetting<bool> DisableDlpAfterThirdParty { get; }
    }
}
