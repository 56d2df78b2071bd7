/*
 * Opens a node of a protected container in an external document viewer process instead of
 * extracting it to disk. Open builds a command line from the container path, the node id and
 * details read from the IContainerReader, then starts the viewer executable from the install
 * location. Extraction is refused: ShouldExtract is false and ExtractNode throws
 * NotSupportedException, and Cleanup has nothing to release.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    internal sealed class SecureViewerNodeHandler : INodeHandler
    {
        public bool ShouldExtract
        {
            get { return false; }
        }

        private readonly IContainerReader _reader;
        private readonly string _containerPath;
        private readonly ITraceSource<AddinEventIds> _trace;

        public SecureViewerNodeHandler(IContainerReader reader, string containerPath, ITraceSource<AddinEventIds> trace)
        {
            // Only the reader is checked; the container path and trace source are stored as given.
            if (reader == null) throw new ArgumentNullException("reader");
            _reader = reader;
            _containerPath = containerPath;
            _trace = trace;
        }

        public void ExtractNode(uint nodeId, string outputDirectory, IExtractProgress progress)
        {
            throw new NotSupportedException();
        }

        public void Open(uint nodeId)
        {
            try
            {
                var builder = new StringBuilder();

                // The path is quoted so that spaces survive argument parsing. For path C:\Docs\a
                // b.sdx and node 7 the line starts /file "C:\Docs\a b.sdx" /Nodeid 7, followed by
                // the /kek and /upn pairs.
                builder.AppendFormat("{0} \"{1}\" {2} {3}", @"/file", _containerPath, @"/Nodeid", nodeId);
                builder.AppendFormat(" {0} {1}", @"/kek", _reader.GetEncodedKey());
                builder.AppendFormat(" {0} {1}", @"/upn", _reader.GetAccessInfo().UserInfo.UserPrincipalName);

                // Looks up the restriction whose Id is "VModes". When there is none, the
                // null-conditional yields null and the /modes argument is left out.
                var modes = _reader.GetAccessInfo().RestrictionList.FirstOrDefault(x => x.Id == "VModes")?.Value;

                if (!string.IsNullOrEmpty(modes))
                {
                    builder.AppendFormat(" /modes \"{0}\"", modes);
                }

                Process.Start(getViewerPath(), builder.ToString());
            }
            catch (Exception ex)
            {
                // Logs the failure and then rethrows, so the caller still gets the original
                // exception.
                _trace.Trace(AddinEventIds.GenericVerbose1, "Failed to open secure document viewer\r\n" + ex.ToString());
                throw;
            }
        }

        public void Cleanup() { }

        #region Local

        private string getViewerPath()
        {
            // The viewer executable is expected directly under SdxUserSettings.InstallLocation.
            return Path.Combine(SdxUserSettings.InstallLocation, "Obrabex.Applications.DocumentViewer.exe");
        }

        private string getKey()
        {
            using (var key = _reader.GetAccessInfo().Key.Copy())
            {
                key.Protect(SecretProtection.Logon);
                return key.ToXmlString();
            }
        }

        #endregion
    }
}
