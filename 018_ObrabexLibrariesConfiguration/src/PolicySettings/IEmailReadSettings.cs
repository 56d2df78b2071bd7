/*
 * Read-only view of the email-read group; its provider defaults both detection flags to true and
 * KeepEncrypted to 0.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IEmailReadSettings
    {
        ConfigurationSetting<bool> DemTextDetection { get; }
        ConfigurationSetting<int> KeepEncrypted { get; }
        ConfigurationSetting<bool> LftLinkDetection { get; }
    }
}
