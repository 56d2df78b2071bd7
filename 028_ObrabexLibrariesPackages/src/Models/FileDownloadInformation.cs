/*
 * Immutable bundle of attachment bytes, name and length for a download, with the MIME type derived
 * from the name.
 */
using System.Runtime.CompilerServices;
using System.Web;
using Obrabex.Sdx.Server.Utilities;
namespace Obrabex.Libraries.Packages.Models;
public class FileDownloadInformation
{
  public byte[] AttachmentData { get; }
  public string AttachmentName { get;}
  public long Length { get; }
  public string Mime => MimeMapping.GetMimeMapping(AttachmentName);
  public FileDownloadInformation(byte[] attachData, string name, long length)
  {
    AttachmentData = attachData;
    AttachmentName = name;
    Length = length;
  }

  /// <summary>
  /// Counts as null when the bytes, the name or the derived MIME type is null or empty; Length is
  /// not checked.
  /// </summary>
  public bool IsNull()
  {
    return AttachmentData.IsNullOrEmpty() || AttachmentName.IsNullOrEmpty() || Mime.IsNullOrEmpty();
  }
}
