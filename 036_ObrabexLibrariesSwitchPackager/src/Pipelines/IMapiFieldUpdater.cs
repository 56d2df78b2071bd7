namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Mapi Field Updater interface
    /// </summary>
    public interface IMapiFieldUpdater
    {
        /// <summary>
        /// Updates the mapi value.
        /// </summary>
        void UpdateMapiValue();
    }
}
