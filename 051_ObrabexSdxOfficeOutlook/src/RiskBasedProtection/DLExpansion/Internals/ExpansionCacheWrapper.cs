/*
 * Puts the CSLib ExpansionCache behind the IExpansionCacheWrapper interface. Each member forwards
 * directly to the wrapped instance, which the constructor takes as given, since
 * ExpansionCacheFactory already rejects null.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Rbp.Client.Models;
using System;
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    internal sealed class ExpansionCacheWrapper : IExpansionCacheWrapper
    {
        private readonly ExpansionCache _expansionCache;

        public bool IsDirty => _expansionCache.IsDirty;

        internal ExpansionCacheWrapper(ExpansionCache expansionCache)
        {
            _expansionCache = expansionCache;
        }

        public void ApplySettingsFromPolicy(ThreatProtection policy)
        {
            _expansionCache.ApplySettingsFromPolicy(policy);
        }

        /// <summary>
        /// Rejects null parameters, then unpacks them into ExpansionCache.CreateContext and wraps
        /// the resulting context. ExpansionContextWrapper.Create throws if that context is null.
        /// </summary>
        public IExpansionContextWrapper CreateContext(CreateExpansionContextParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            return ExpansionContextWrapper.Create(_expansionCache.CreateContext(parameters.Recipients, parameters.DemPolicy, parameters.FromAddress, parameters.SenderAddress));
        }

        public bool Deserialize(string key, TextReader reader)
        {
            return _expansionCache.Deserialize(key, reader);
        }

        /// <summary>
        /// clearDirty defaults to true. A plain Serialize call, as ExpansionCacheWriter makes,
        /// therefore asks the cache to clear the dirty flag that IsDirty reports.
        /// </summary>
        public void Serialize(string key, TextWriter writer, bool clearDirty = true)
        {
            _expansionCache.Serialize(key, writer, clearDirty);
        }
    }
}
