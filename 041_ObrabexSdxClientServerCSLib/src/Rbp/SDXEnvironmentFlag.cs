using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.ClientServer.CSLib.Rbp
{
  /// <summary>Environment flags read by recipient expansion that EnvironmentFlags has no name for.</summary>
  public static class SDXEnvironmentFlag
  {
    public const EnvironmentFlags AttachmentsAfterEncrypt = (EnvironmentFlags)0x200;
  }
}
