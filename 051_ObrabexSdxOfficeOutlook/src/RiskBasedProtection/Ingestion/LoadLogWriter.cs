using System;
using System.IO;
using Obrabex.Libraries.Ingestion.Contract;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    /// <summary>
    /// The V1 load log that RbpHistoryStore writes to: each entry is appended to a file in the
    /// folder of the ingestion state file.
    /// </summary>
    internal sealed class LoadLogWriter : ILoadLogWriter
    {
        private readonly string _path;

        public LoadLogWriter(string fileName)
        {
            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obrabex", "6", fileName);
        }

        public Stream CreateLogStream()
        {
            return new FileStream(_path, FileMode.Append, FileAccess.Write);
        }

        public void WriteStream(Stream stream)
        {
            stream.Flush();
        }
    }
}
