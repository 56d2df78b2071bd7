/*
 * Contracts for version-specific policy keys, each exposing an AddinList, reachable by name
 * through dictionaries or through three fixed version properties.
 */
using System.Collections.Generic;

namespace Obrabex.Libraries.Registrar.CurrentUser.Resiliency;

public interface IOutlookPolicyKeys
{
    Dictionary<string, IPolicyResiliencyKey> Resiliency { get; }
    IPolicyResiliencyKey Version16 { get; }
    IPolicyResiliencyKey Version15 { get; }
    IPolicyResiliencyKey Version14 { get; }
    Dictionary<string, IPolicyResiliencyKey> KeysForSupportedVersions();
}

public interface IPolicyResiliencyKey
{
    AddinList AddinList { get; }
}
