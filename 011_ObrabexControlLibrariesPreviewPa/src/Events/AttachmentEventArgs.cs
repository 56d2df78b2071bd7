using System;

namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	/// <summary>
	/// A request to save one attachment (NodeId) or, when All is set, every attachment.
	/// </summary>
	public sealed class AttachmentEventArgs : EventArgs
	{
		public AttachmentEventArgs(bool all, uint nodeId)
		{
			All = all;
			NodeId = nodeId;
		}

		public bool All { get; }
		public uint NodeId { get; }
	}
}
