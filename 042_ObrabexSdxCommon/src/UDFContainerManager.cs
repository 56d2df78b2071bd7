/*
 * Scans optical drives for container files in a Switch folder at the drive root, remembering per
 * drive which media ids it has already reported. GetContainers returns only files whose media id
 * is new since that drive was last scanned. A drive that is not ready has its ids cleared, so
 * media put back in are reported again. GetContainerPath checks one fixed file name on a given
 * drive root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obrabex.Sdx.Project.Container;

namespace Obrabex.Sdx.Common
{
    class SwitchDriveInfo
    {
        public string DriverLetter;
        public Dictionary<Guid, string> Containers = new Dictionary<Guid, string>();
    }

    public class UDFContainerManager
    {
        private readonly List<SwitchDriveInfo> _drives = new List<SwitchDriveInfo>();

        /// <summary>
        /// Gets all containers.
        /// </summary>
        /// <returns></returns>
        public string[] GetContainers()
        {
            var buffer = new List<string>();

            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType != DriveType.CDRom)
                {
                    continue;
                }

                // Drive records persist across calls and are matched by root text, e.g. D:\.
                var drive = _drives.Find(d => d.DriverLetter.Equals(di.RootDirectory.ToString()));

                if (drive == null)
                {
                    drive = new SwitchDriveInfo
                    {
                        DriverLetter = di.RootDirectory.ToString()
                    };

                    _drives.Add(drive);
                }

                if (di.IsReady)
                {
                    var path = string.Format(@"{0}Switch", di.RootDirectory);
                        
                    var containers = Directory.Exists(path)
                        ? Directory.GetFiles(path, "*.switch", SearchOption.TopDirectoryOnly)
                        : new string[0];

                    foreach (var container in containers)
                    {
                        var switchHeader = SDXHeader.ReadFromFile(container);

                        // Unreadable headers and ids already recorded for this drive are skipped,
                        // so two files with the same id on one disc report only the first found.
                        if (switchHeader == null || drive.Containers.ContainsKey(switchHeader.mediaGUID))
                            continue;

                        drive.Containers.Add(switchHeader.mediaGUID, container);
                        buffer.Add(container);
                    }
                }
                else
                {
                    // Clearing here means removing or swapping a disc resets what counts as new.
                    drive.Containers.Clear();
                }
            }

            return buffer.ToArray();
        }

        public string GetContainerPath(string drive)
        {
            // drive has to end with a separator, as a root such as D:\ does; an empty string is
            // returned when no readable container is found.
            var path = string.Format(@"{0}Switch\Obrabex.switch", drive);

            if (File.Exists(path))
            {
                var switchHeader = SDXHeader.ReadFromFile(path);

                if (switchHeader != null)
                {
                    return path;
                }
            }

            return string.Empty;
        } 
    }
}
