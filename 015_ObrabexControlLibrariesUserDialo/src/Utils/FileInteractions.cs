using System.Diagnostics;
using System.IO;

namespace Obrabex.ControlLibraries.UserDialogs.Utils
{
    /// <summary>
    /// Command actions of the download-completed dialog; the parameter is the file's path.
    /// </summary>
    public static class FileInteractions
    {
        /// <summary>Opens Explorer on the file's folder with the file selected.</summary>
        public static void OpenExplorer(object parameter)
        {
            if (parameter is string path && File.Exists(path))
            {
                Process.Start("explorer.exe", $"/select,\"{path}\"");
            }
        }

        /// <summary>Opens the file with its default program.</summary>
        public static void OpenFileAction(object parameter)
        {
            if (parameter is string path && File.Exists(path))
            {
                Process.Start(path);
            }
        }
    }
}
