/*
 * File-system operations the attachment readers use to check, name, create, launch and zone-mark
 * files.
 */
using System.IO;

namespace Obrabex.Libraries.Packages.Common
{
    public interface IFileAccess
    {
        bool Exists(string filename);
        string CreateFilename(string directory, string name);
        Stream Create(string filename);
        void Launch(string filename, string args);
        bool CreateInternetZoneIdentifier(string filename);
    }
}
