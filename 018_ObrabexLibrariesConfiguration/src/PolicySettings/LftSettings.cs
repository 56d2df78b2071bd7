/*
 * Groups five settings read through ILftSettings: two bools, a uint maximum and a uint minimum in
 * KB, and an int mode. Only this assembly can construct it. The maximum comes before the minimum
 * in the constructor, and both are uint, so swapping them compiles silently and assigns each value
 * to the wrong property.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class LftSettings : IConfigurationGroup, ILftSettings
    {

        internal LftSettings(
            ConfigurationSetting<bool> largeFileAttach,
            ConfigurationSetting<bool> largeFileBar,
            ConfigurationSetting<uint> largeFileMaxKB,
            ConfigurationSetting<uint> largeFileMinKB,
            ConfigurationSetting<int> largeFileMode)
        {
            LargeFileAttach = largeFileAttach;
            LargeFileBar = largeFileBar;
            LargeFileMaxKB = largeFileMaxKB;
            LargeFileMinKB = largeFileMinKB;
            LargeFileMode = largeFileMode;
        }

        #region Properties

        public ConfigurationSetting<bool> LargeFileAttach { get; }

        public ConfigurationSetting<bool> LargeFileBar { get; }

        public ConfigurationSetting<uint> LargeFileMaxKB { get; }

        public ConfigurationSetting<uint> LargeFileMinKB { get; }

        public ConfigurationSetting<int> LargeFileMode { get; }

        #endregion
    }
}
