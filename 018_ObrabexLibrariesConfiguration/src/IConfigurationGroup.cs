namespace Obrabex.Libraries.Configuration
{
    /// <summary>
    /// Marks a settings group; its ConfigurationSetting properties are read by reflection.
    /// </summary>
    public interface IConfigurationGroup
    {
    }
}
