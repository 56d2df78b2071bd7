using System.Configuration;

namespace Obrabex.ControlLibraries.DynamicTextControl.Properties
{
    /// <summary>
    /// Application settings; LanguageFile names the default language file beside the dll.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("Texts.txt")]
        public string LanguageFile => (string)this["LanguageFile"];
    }
}
