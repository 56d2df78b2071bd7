/*
 * Stores a project file's source and cached locations as tab-separated UTF-8 for a node's Extra,
 * and parses them back.
 */
using System.IO;
using System.Text;

namespace Obrabex.Sdx.Project
{
    /// <summary>Where a project file comes from, kept in its node's Extra as UTF-8 "driveType\tsource\tcached\tfileType".</summary>
    public class SourceFileInfo
    {
        public string SourceLocation { get; set; }
        public string CachedFileLocation { get; set; }

        public static SourceFileInfo Load(byte[] data)
        {
            // ToArray writes a null CachedFileLocation as empty, so "Unknown\tC:\a.txt\t\t" loads
            // with CachedFileLocation "" and SourceLocation "C:\a.txt"; fields beyond the split
            // become null.
            string[] split = Encoding.UTF8.GetString(data).Split('\t');
            return new SourceFileInfo
            {
                SourceLocation = split.Length > 1 ? split[1] : null,
                CachedFileLocation = split.Length > 2 ? split[2] : null
            };
        }

        public byte[] ToArray()
        {
            return Encoding.UTF8.GetBytes(DriveType.Unknown + "\t" + SourceLocation + "\t" + CachedFileLocation + "\t");
        }
    }
}
