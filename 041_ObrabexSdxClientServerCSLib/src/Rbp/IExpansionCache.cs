/*
 * Contract for a cache keyed by string that stores each entry with the UTC time it was received.
 * It also exposes a member limit, several periods, and a method that applies a ThreatProtection
 * policy.
 */
namespace Obrabex.Sdx.ClientServer.CSLib.Rbp
{
    using System;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

    public interface IExpansionCache
    {
        int MaxMembers { get; }
        TimeSpan RefreshPeriod { get; }
        TimeSpan StalePeriod { get; }
        TimeSpan ErrorCachePeriod { get; }
        void ApplySettingsFromPolicy(ThreatProtection policy);
        bool TryGet(string key, out DateTime receivedUtc, out object entry);
        void Set(string key, DateTime receivedUtc, object entry);
    }
}
