using Obrabex.Libraries.Packages.Attachments;

namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	/// <summary>
	/// An attachment copied out of the package and the directory it was copied to.
	/// </summary>
	public interface ICopyAttachmentInfoResponse
	{
		IAttachmentInfo AttachmentInfo { get; }
		string Directory { get; }
	}
}
