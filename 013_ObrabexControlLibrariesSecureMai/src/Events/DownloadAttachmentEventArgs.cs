using System;

namespace Obrabex.ControlLibraries.SecureMail
{
    /// <summary>
    /// A request to download one large-file attachment (NodeId) or, when All is set, every one;
    /// SaveTemp downloads to the temporary folder and Open opens the file afterwards.
    /// </summary>
    public sealed class DownloadAttachmentEventArgs : EventArgs
    {
        public DownloadAttachmentEventArgs(uint nodeId, bool all = false, bool saveTemp = false, bool open = false)
        {
            NodeId = nodeId;
            All = all;
            SaveTemp = saveTemp;
            Open = open;
        }

        public uint NodeId { get; }
        public bool All { get; }
        public bool SaveTemp { get; }
        public bool Open { get; }
    }
}
