using Obrabex.Libraries.MachineEnvironments.Settings;

namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// Passing an empty fileName gives the per-user root folder that the cache creates subfolders
    /// under.
    /// </summary>
    public interface IClientConfiguration
    {
        /// <summary>
        /// Retrieves the path for storing the config items
        /// </summary>
        /// <returns>The filepath for the config items</returns>
        string StoredFilePath(string esiHost, string upn, string fileName);

        /// <summary>
        /// Retrieves the configuration settings configured on this machine.
        /// </summary>
        IUserSettings UserSettings();
    }
}
