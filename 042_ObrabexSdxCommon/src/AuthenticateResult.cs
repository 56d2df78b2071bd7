/*
 * Result of an authentication that carries the session ID, account info and connection type;
 * setters are limited to this assembly.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.Common
{
  [Serializable]
  public class AuthenticateResult
  {
    public Guid ID { get; internal set; }
    public UserAccountInfo UserAccountInfo { get; internal set; }
    public ConnectionType ConnectionType { get; internal set; }

    public AuthenticateResult(Guid id, UserAccountInfo accountInfo, ConnectionType state)
    {
      ID = id;
      UserAccountInfo = accountInfo;
      ConnectionType = state;
    }
  }
}
