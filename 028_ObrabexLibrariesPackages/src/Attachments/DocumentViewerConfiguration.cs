/*
 * Locates the external document viewer and builds its command line. The viewer path is a fixed
 * executable name under the install location, read from a registry provider created once in the
 * constructor. Filename checks that the file exists on every call and returns null if it does not.
 * Arguments emits the quoted container path, the node id, an encrypted XML form of the media key,
 * the user principal name and, when set, the VModes restriction.
 */
using Obrabex.Common.Crypto;
using Obrabex.Libraries.Packages.Common;
using System.Linq;
using System.Text;
using Obrabex.Libraries.Packages.Providers;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.Packages.Attachments
{
	internal sealed class DocumentViewerConfiguration : IDocumentViewerConfiguration
    {
        private readonly IFileAccess _fileAccess;
        private readonly IRegistryProvider _registryProvider;

        public DocumentViewerConfiguration(IRegistryProviderFactory registryProviderFactory, IFileAccess fileAccess)
        {
            _fileAccess = fileAccess;
            _registryProvider = registryProviderFactory.Create();
        }

        public string Filename()
        {
            var filename = _fileAccess.CreateFilename(_registryProvider.InstallLocation, "Obrabex.Applications.DocumentViewer.exe");

            if (_fileAccess.Exists(filename))
            {
                return filename;
            }

            return null;
        }

        public string Arguments(uint nodeId, string containerPath, MediaAccessInfo mediaAccessInfo)
        {
            var arguments = new StringBuilder();
            // For example, path C:\p.sdx and node 7 give /file "C:\p.sdx" /Nodeid 7; the user
            // principal name is not quoted.
            arguments.AppendFormat("/file \"{0}\" /Nodeid {1}", containerPath, nodeId);
            arguments.AppendFormat(" /kek {0}", GetEncodedKey(mediaAccessInfo));
            arguments.AppendFormat(" /upn {0}", mediaAccessInfo.UserInfo.UserPrincipalName);

            // Uses the first restriction with that id; if it is absent or empty, no /modes switch
            // is added.
            var modes = mediaAccessInfo.RestrictionList.FirstOrDefault(x => x.Id == "VModes")?.Value;
            if (!string.IsNullOrEmpty((string)modes))
            {
                arguments.AppendFormat(" /modes \"{0}\"", modes);
            }

            return arguments.ToString();
        }

        private string GetEncodedKey(MediaAccessInfo mediaAccessInfo)
        {
            // Protection is applied to a copy, which is disposed after serialization.
            using (var key = mediaAccessInfo.Key.Copy())
            {
                key.Protect(SecretProtection.Encrypted);
                return key.ToXmlString();
            }
        }
    }
}
