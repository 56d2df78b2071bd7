/*
 * Read-only view of the large file group; the two size limits are unsigned, while LargeFileMode is
 * signed and defaults to 2.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface ILftSettings
    {
        ConfigurationSetting<bool> LargeFileAttach { get; }
        ConfigurationSetting<bool> LargeFileBar { get; }
        ConfigurationSetting<uint> LargeFileMaxKB { get; }
        ConfigurationSetting<uint> LargeFileMinKB { get; }
        ConfigurationSetting<int> LargeFileMode { get; }
    }
}
