/*
 * Sets a version-changed flag when any DLL is deleted from the folder the assembly was loaded
 * from. StartChangeWatcher must be called first; HasVersionChanged only reports the flag.
 */
using System.IO;
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal class VersionManager : IVersionChangeWatcher, IVersionChangedProvider
    {
        private bool _hasChanged;
        private FileSystemWatcher _watcher;
        
        public bool HasVersionChanged()
        {
           return _hasChanged;
        }

        public void StartChangeWatcher()
        {
            _watcher = new FileSystemWatcher(Utilities.GetAssemblyLocation());
            // Only deletions of files matching "*.dll" are handled; creations and changes are not.
            _watcher.Filter = "*.dll";

            _watcher.Deleted += SetVersionChanged;
            
            _watcher.EnableRaisingEvents = true;
        }

        private void SetVersionChanged(object sender, FileSystemEventArgs e)
        {
            _hasChanged = true;

            // Events stop after the first deletion, since the flag is never reset.
            _watcher.EnableRaisingEvents = false;
        }
    }
    
}
