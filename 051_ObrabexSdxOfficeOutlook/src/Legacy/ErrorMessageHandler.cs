using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    sealed class ErrorMessageHandler
    {
        /// <summary>
        /// Dumps a text file to the temp folder. The filename will contain a timestamp and the
        /// assembly version.
        /// </summary>
        /// <param name="ex">The exception to dump</param>
        public static void DumpException(Exception ex)
        {
            // The version is written as major.minor and build only, so the revision number never
            // appears in the dump.
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Switch Version {0}.{1} (Build {2}) ", ver.Major, ver.Minor, ver.Build);
            sb.AppendFormat(".NET Version: {0}", Environment.Version);
            sb.AppendLine(ex.ToString());

            // The timestamp has one-second resolution, so two dumps in the same second share a
            // name and the later one overwrites the earlier.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), getErrorFilename()), sb.ToString());
        }
        private static string getErrorFilename()
        {
            string exeName = "switch";
            try
            {
                // try and extract the exe name
                string exeFullPath = Process.GetCurrentProcess().MainModule.ModuleName;
                // Everything from the first period on is cut, so "a.b.exe" gives "a". A name
                // starting with a period is kept whole.
                int firstPeriod = exeFullPath.IndexOf(".");
                if (firstPeriod > 0)
                {
                    exeFullPath = exeFullPath.Substring(0, firstPeriod);
                }
                exeName = exeFullPath;
            }
            catch { }

            return "switch-" + exeName + "-error-" + DateTime.Now.ToString("ddMMyy-HHmmss") + ".txt";
        }
    }

}
