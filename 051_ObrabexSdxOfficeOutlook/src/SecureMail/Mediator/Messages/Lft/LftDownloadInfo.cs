/*
 * Immutable description of one file to fetch from a container: the reader, the node id inside it,
 * a file path and an Open flag.
 */
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Lft
{
    internal sealed class LftDownloadInfo
    {
        public IContainerReader Reader { get; }
        public uint NodeId { get; }
        public string FilePath { get; }
        public bool Open { get; }

        public LftDownloadInfo(IContainerReader reader, uint nodeId, string filePath, bool open)
        {
            Reader = reader;
            NodeId = nodeId;
            FilePath = filePath;
            Open = open;
        }
    }
}
