using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor
{
  /// <summary>
  /// Class describing a package still waiting to be uploaded.
  /// </summary>
  [Serializable]
  public sealed class PackageUploadInfo
  {
    /// <summary>
    /// Marked Serializable: formatter-based serialisation stores backing field names, so renaming
    /// these properties breaks stored data.
    /// </summary>
    public string[] SourceFiles { get; set; }
    public string ContainerFile { get; set; }
    public UploadLocation Location { get; set; }
    public DataExchangeMechanism DataExchangeMechanism { get; set; }
    public UploadPart[] Parts { get; set; }
  }
}
