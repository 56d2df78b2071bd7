/*
 * Read-only view of an attachment: its node id and file name.
 */
namespace Obrabex.Libraries.Packages.Attachments
{
    public interface IAttachmentInfo
    {
        uint Id { get; }

        string Filename { get; }
    }
}
