using Obrabex.Libraries.Packages.Attachments;

namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	/// <summary>
	/// Represents Copy Attachment Information response containing saving file <see cref="Directory"/>
	/// and <see cref="IAttachmentInfo.Id"/>.
	/// </summary>
	public sealed class CopyAttachmentInfoResponse : ICopyAttachmentInfoResponse
	{
		/// <inheritdoc/>
		public IAttachmentInfo AttachmentInfo { get; }

		/// <inheritdoc/>
		public string Directory { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CopyAttachmentInfoResponse"/>.
		/// </summary>
		/// <param name="attachmentInfo"> The <see cref="IAttachmentInfo"> model.</see></param>
		/// <param name="directory">The directory to save the attachments files into.</param>
		public CopyAttachmentInfoResponse(IAttachmentInfo attachmentInfo, string directory)
		{
			// Both values are stored as given; neither is checked for null.
			AttachmentInfo = attachmentInfo;
			Directory = directory;
		}
	}
}
