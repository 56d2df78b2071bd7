/*
 * Loads the current user's expansion cache from its per-user file and undoes the Windows data
 * protection applied by ExpansionCacheWriter. It returns a wrapper, an empty one when the file is
 * absent, and failures are traced instead of thrown.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System;
using System.IO;
using System.Security.Cryptography;
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    internal sealed class ExpansionCacheReader : IExpansionCacheReader
    {
        private readonly IExpansionCacheFactory _expansionCacheFactory;
        private readonly IRequireUserAccountInfo _requireUserAccountInfo;
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public ExpansionCacheReader(IExpansionCacheFactory expansionCacheFactory, IRequireUserAccountInfo requireUserAccountInfo, ITraceSource<AddinEventIds> traceSource)
        {
            _expansionCacheFactory = expansionCacheFactory;
            _requireUserAccountInfo = requireUserAccountInfo;
            _traceSource = traceSource;
        }

        public IExpansionCacheWrapper Read()
        {
            // The empty cache is created before the try block. A missing file, a user id failure,
            // a decryption error or an unreadable file therefore still yields this wrapper rather
            // than an exception.
            IExpansionCacheWrapper expansionCacheWrapper = _expansionCacheFactory.Create(new ExpansionCache());
            try
            {
                string userId = _requireUserAccountInfo.UserAccountInfo.UserId.ToString();
                string expansionCacheFilePath = ExpansionCacheUtils.GetExpansionCacheFilePath(userId);
                if (File.Exists(expansionCacheFilePath))
                {
                    // Unprotect runs with no extra entropy and CurrentUser scope, matching the
                    // writer, so only the same Windows user can decrypt the file.
                    _traceSource.Trace(AddinEventIds.ExpansionCacheReadStart, userId);
                    using MemoryStream input = new MemoryStream(ProtectedData.Unprotect(File.ReadAllBytes(expansionCacheFilePath), null, DataProtectionScope.CurrentUser));
                    using TextReader reader = new StreamReader(input);
                    // The user id is passed as the key, as in ExpansionCacheWriter. A false result
                    // is traced, not treated as an error, and the wrapper is returned in whatever
                    // state Deserialize left it.
                    bool value = expansionCacheWrapper.Deserialize(userId, reader);
                    _traceSource.Trace(AddinEventIds.ExpansionCacheDeserialiseResult, value);
                }
            }
            catch (Exception ex)
            {
                _traceSource.Trace(AddinEventIds.ExpansionCacheReadError, ex.Message);
            }
            return expansionCacheWrapper;
        }
    }
}
