/*
 * Immutable pair of an attachment's node id and file name, both fixed at construction.
 */
namespace Obrabex.Libraries.Packages.Attachments
{
    public sealed class AttachmentInfo : IAttachmentInfo
    {
        public AttachmentInfo(string filename, uint id)
        {
            Filename = filename;
            Id = id;
        }

        public uint Id { get; }

        public string Filename { get; }
    }
}
