/*
 * Saves an expansion cache to the current user's file. The cache is serialized into memory under
 * the user id key, encrypted with Windows data protection for the current user, then written in
 * one call that overwrites any earlier file. ExpansionCacheReader reverses these steps.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System;
using System.IO;
using System.Security.Cryptography;
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    internal sealed class ExpansionCacheWriter : IExpansionCacheWriter
    {
        private readonly IRequireUserAccountInfo _requireUserAccountInfo;
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public ExpansionCacheWriter(IRequireUserAccountInfo requireUserAccountInfo, ITraceSource<AddinEventIds> traceSource)
        {
            _requireUserAccountInfo = requireUserAccountInfo;
            _traceSource = traceSource;
        }

        public void Write(IExpansionCacheWrapper expansionCache)
        {
            // Only a null cache throws. Every failure after this point is traced with its message
            // instead.
            if (expansionCache == null)
            {
                throw new ArgumentNullException("expansionCache");
            }
            try
            {
                string userId = _requireUserAccountInfo.UserAccountInfo.UserId.ToString();
                string expansionCacheFilePath = ExpansionCacheUtils.GetExpansionCacheFilePath(userId);
                _traceSource.Trace(AddinEventIds.ExpansionCacheWriteStart, userId);
                using MemoryStream memoryStream = new MemoryStream();
                using TextWriter textWriter = new StreamWriter(memoryStream);
                // Serialize runs with its default clearDirty of true, so the dirty flag is cleared
                // here, before the file is written.
                expansionCache.Serialize(userId, textWriter);
                // StreamWriter buffers its output, so without this flush memoryStream.ToArray
                // would miss some or all of the serialized text.
                textWriter.Flush();
                // Errors, including a missing obrabex folder, are traced and swallowed, so a
                // failed write leaves the previous file as it was.
                File.WriteAllBytes(expansionCacheFilePath, ProtectedData.Protect(memoryStream.ToArray(), null, DataProtectionScope.CurrentUser));
                _traceSource.Trace(AddinEventIds.ExpansionCacheSerialiseComplete);
            }
            catch (Exception ex)
            {
                _traceSource.Trace(AddinEventIds.ExpansionCacheWriteError, ex.Message);
            }
        }
    }
}
