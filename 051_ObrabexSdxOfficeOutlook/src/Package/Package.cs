/*
 * Fetches a package's media access info and key, optionally from an in-memory temporary cache
 * first, otherwise from the server, then checks its restrictions and caches the reply. The
 * session's key store is the fallback when the server reports unknown media or a WebException
 * occurs. It is cleared for the media on access denied or when a reply has no CacheUntilUtc.
 */
using System;
using System.Net;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Libraries.SessionTasks;

namespace Obrabex.Sdx.Office.Outlook.Package
{
    class Package
    {
        private readonly TemporaryKeyCache _tempKeyCache = new TemporaryKeyCache();
        private KeyCollection _keyCollection;
        private IEsiSession _session;
        /// <summary>
        /// Loaded from the session's key store on first use; if that is null, a new empty
        /// collection is used and kept for later calls.
        /// </summary>
        public KeyCollection Keys => _keyCollection ?? (_keyCollection = _session.Query().KeyStore ?? new KeyCollection());

        public Package(IEsiSession session)
        {
            _session = session;
        }

        public MediaAccessInfo AccessPackage(MediaAccessRequest request, bool checkTempCache)
        {
            MediaAccessInfo accessInfo;
            var id = new KeyIdentifier(request.MediaId.MediaGuid);

            try
            {
                if (checkTempCache)
                {
                    CachedKey cachedKey = _tempKeyCache.Keys.GetKey(id);
                    if (cachedKey != null)
                    {
                        return cachedKey.ToMediaAccessInfo();
                    }
                }

                using (IServiceConnection services = _session.Services())
                {
                    accessInfo = services.AccessMediaEx(request);

                    // An unsupported required restriction throws a plain Exception. The generic
                    // catch below rethrows it because it is not a WebException, and nothing is
                    // cached.
                    if (accessInfo.RestrictionList != null )
                        if( ! PackageRestrictionValidator.Validate(accessInfo.RestrictionList))
                            throw new Exception("Unknown Package Restriction");
                    // Every successful reply goes into the temporary cache, even one without
                    // CacheUntilUtc that is removed from the key store below.
                    _tempKeyCache.Keys.Add(id, accessInfo.Key, accessInfo);

                    // With CacheUntilUtc the key is stored with an expiry restriction; without it,
                    // any earlier stored entry for this media is dropped.
                    if (accessInfo.CacheUntilUtc.HasValue)
                    {
                        Keys.Add(id, accessInfo.Key, accessInfo);
                        Keys.SetRestrictions(id, new KeyRestrictions(accessInfo.CacheUntilUtc.Value), true);
                    }
                    else
                    {
                        Keys.Remove(id);
                    }
                }
            }
            catch (ConnectionPointException ex)
            {
                // Unknown media is answered from the key store when it still holds the key. A
                // throw in this clause is not caught by the catch below, so these faults skip the
                // WebException fallback.
                if (ex.CPFaultCode == CPFaultCode.InvalidParameter && ex.CPFaultSubCode == CPFaultSubCode.UnknownMedia)
                {
                    var cachedKey = Keys.GetKey(id);
                    if (cachedKey != null)
                    {
                        return cachedKey.ToMediaAccessInfo();
                    }
                }

                // Dropping the stored key here means a later unknown-media or network failure
                // finds nothing to return for this media.
                if (ex.CPFaultCode == CPFaultCode.AccessDenied)
                {
                    Keys.Remove(id);
                }

                throw;
            }
            catch (Exception ex)
            {
                // Only network failures fall back here, and they use the key store rather than the
                // temporary cache; without a stored key the original exception is rethrown.
                if (ex is WebException)
                {
                    var cachedKey = Keys.GetKey(id);
                    if (cachedKey == null)
                    {
                        throw;
                    }

                    accessInfo = cachedKey.ToMediaAccessInfo();
                }
                else
                {
                    throw;
                }
            }

            return accessInfo;
        }
    }
}
