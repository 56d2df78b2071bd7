/*
 * Turns media identifiers written as text into MediaId values and back, and gives them value
 * equality. Both the throwing string constructor and TryParse go through one private parser that
 * fills the instance field by field; ToString writes a form that parser accepts.
 */
using System;
using System.Text.RegularExpressions;
using Obrabex.Sdx.Container;

// ReSharper disable once CheckNamespace
namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1
{
  /// <summary>
  /// Media ID structure, composed by media GUID, optional organization GUID and optional server name.
  /// </summary>
  public partial class MediaId
  {
    private static readonly Regex s_mediaRegex = new Regex(@"^\s*(?<guid>[0-9a-f-]{32,40})([:|#|_](?<orgid>[0-9a-f-]{32,40}))?(@(?<server>[\w\._-]+))?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    public MediaId()
    {
    }

    public MediaId(SDXParameters sdxParameters)
    {
      if (sdxParameters != null)
      {
        MediaGuid = sdxParameters.MediaId;
        OrganizationId = sdxParameters.OrganizationId;
        ServerName = sdxParameters.ServerName;
      }
    }

    public MediaId(string mediaId)
    {
      if (!tryParse(mediaId, this))
      {
        throw new FormatException("Invalid MediaID format");
      }
    }

    /// <summary>
    /// Parses into a fresh instance and hands it out only on success, so a partly filled object
    /// never escapes.
    /// </summary>
    public static bool TryParse(string mediaId, out MediaId mid)
    {
      var result = new MediaId();
      if (tryParse(mediaId, result))
      {
        mid = result;
        return true;
      }
      
      mid = null;
      return false;
    }


    private static bool tryParse(string mediaId, MediaId mid)
    {
      // Inputs longer than 300 characters are rejected before the regex runs.
      if (null == mediaId || mediaId.Length > 300)
      {
        return false;
      }

      var match = s_mediaRegex.Match(mediaId);
      if (!match.Success)
      {
        return false;
      }

      Guid guid;
      // Dashes are stripped first, so dashes may sit anywhere, but exactly 32 hex digits must
      // remain.
      if (!Guid.TryParse(match.Groups["guid"].Value.Replace("-", ""), out guid))
      {
        return false;
      }
      mid.MediaGuid = guid;

      if (match.Groups["orgid"].Success)
      {
        if (!Guid.TryParse(match.Groups["orgid"].Value.Replace("-", ""), out guid))
        {
          return false;
        }
        mid.OrganizationId = guid;
      }

      if (match.Groups["server"].Success)
      {
        // The server part must also be a host name or IP address that Uri.CheckHostName
        // recognizes.
        if (Uri.CheckHostName(match.Groups["server"].Value) == UriHostNameType.Unknown)
        {
          return false;
        }
        mid.ServerName = match.Groups["server"].Value;
      }

      return true;
    }


    public override bool Equals(object obj)
    {
      var mid = obj as MediaId;
      if (null == mid)
      {
        return false;
      }

      return MediaGuid == mid.MediaGuid && OrganizationId == mid.OrganizationId && ServerName == mid.ServerName;
    }

    public override int GetHashCode()
    {
      // Only MediaGuid is hashed, which stays consistent with Equals because equal ids share it.
      return MediaGuid.GetHashCode();
    }

    public override string ToString()
    {
      // For example, "<32 hex>#<32 hex>@host" is written with no dashes and '#' as the separator.
      return MediaGuid.ToString("n")
        + (OrganizationId.HasValue ? "#" + OrganizationId.Value.ToString("n") : string.Empty)
        + (string.IsNullOrEmpty(ServerName) ? string.Empty : "@" + ServerName);
    }
  }
}
