/*
 * Contract of the per-user policy store: load a cached session from a token, synchronise it with a
 * host, then read decoded policies, account data and archive settings.
 */
namespace Obrabex.Libraries.Policies
{
    using Obrabex.Common.Crypto;
    using Obrabex.Libraries.Policies.Contracts;
    using Obrabex.Libraries.Policies.Serialized;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using System;

    public interface IEsiPolicyStore
    {
        /// <summary>
        /// True once the refresh deadline from the last sync has passed.
        /// </summary>
        bool IsReadyForPolicyUpdate { get; }

        /// <summary>
        /// Server timestamp of the last merged update.
        /// </summary>
        DateTime LastPolicySyncDateTime { get; }

        IPolicyResult PolicyResults { get; set; }

        string PolicyAuthenticationServer();

        void ClearSession();

        EventFormatStringsPolicy GetEventFormatStringsPolicy();

        CachedSession RetrievePolicies(Secret token);

        void Synchronise(string host, Secret token);

        ClassificationPolicy GetClassificationPolicy();

        DEMPolicy GetDemPolicy();

        ThreatProtection GetThreatProtectionPolicy();

        UserAccountInfo GetUserAccountInfo();

        EmailArchiveInfo GetEmailArchiveInfo();

        SettingsPolicy GetSettingsPolicy();
    }
}
