/*
 * Describes one attachment of a decrypted package: file name, type, size, container node id and
 * MIME type.
 */
namespace Obrabex.Libraries.Packages.Models;

public class DecryptedAttachment
{
  public string FileName { get; set; }
  public string Type { get; set; }
  public double FileSize { get; set; }
  public uint NodeId { get; set; }
  public string MimeType { get; set; }
}
