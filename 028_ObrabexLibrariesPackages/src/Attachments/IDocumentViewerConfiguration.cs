/*
 * Supplies the external viewer's path, or null when absent, and its command-line arguments.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.Packages.Attachments
{
    public interface IDocumentViewerConfiguration
    {
        string Filename();

        string Arguments(uint nodeId, string containerPath, MediaAccessInfo mediaAccessInfo);
    }
}
