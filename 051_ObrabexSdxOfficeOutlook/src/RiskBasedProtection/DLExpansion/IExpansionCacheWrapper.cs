/*
 * Wraps an expansion cache: builds contexts from parameters, loads and saves under a key through
 * text readers and writers, applies ThreatProtection policy settings, and reports unsaved changes
 * through IsDirty.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Rbp.Client.Models;
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public interface IExpansionCacheWrapper
    {
        IExpansionContextWrapper CreateContext(CreateExpansionContextParameters parameters);
        bool Deserialize(string key, TextReader reader);
        /// <summary>
        /// clearDirty defaults to true.
        /// </summary>
        void Serialize(string key, TextWriter writer, bool clearDirty = true);
        void ApplySettingsFromPolicy(ThreatProtection policy);
        bool IsDirty { get; }
    }
}
