using System;
using Obrabex.ControlLibraries.PreviewPane.Models;

namespace Obrabex.ControlLibraries.SecureMail
{
    /// <summary>The download state an attachment (NodeId) reached, and the file it went to.</summary>
    public sealed class AttachmentStateEventArgs : EventArgs
    {
        public AttachmentStateEventArgs(uint nodeId, LftState state, string filePath)
        {
            NodeId = nodeId;
            State = state;
            FilePath = filePath;
        }

        public uint NodeId { get; }
        public LftState State { get; }
        public string FilePath { get; }
    }
}
