/*
 * Status option for the Properties tab. Key is the MediaStatus name, and Value is its display text
 * from FileReaderCache.ObrabexFileReader. The lookup key is "MediaStatus" followed by the name, so
 * MediaStatus.Completed looks up "MediaStatusCompleted".
 */
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab
{
    public sealed class Selection
    {
        public Selection(MediaStatus key)
        {
            Key = key.ToString();
            Value = MediaStatusToDisplay(key);
        }

        public string Key { get; set; }

        public string Value { get; set; }

        private string MediaStatusToDisplay(MediaStatus status)
        {
            var key = $"{nameof(MediaStatus)}{status}";
            return FileReaderCache.ObrabexFileReader[key];
        }
    }
}
