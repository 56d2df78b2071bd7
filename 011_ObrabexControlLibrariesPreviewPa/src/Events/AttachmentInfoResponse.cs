namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	/// <summary>
	/// The host's answer to a save request: the attachment's node id and the full path to write it to.
	/// </summary>
	public interface IAttachmentInfoResponse
	{
		uint Id { get; }
		string FullName { get; }
	}

	public sealed class AttachmentInfoResponse : IAttachmentInfoResponse
	{
		public AttachmentInfoResponse(string fullName, uint id)
		{
			FullName = fullName;
			Id = id;
		}

		public uint Id { get; }
		public string FullName { get; }
	}
}
