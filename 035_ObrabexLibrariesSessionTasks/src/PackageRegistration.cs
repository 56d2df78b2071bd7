using System;
using System.Linq;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.ControlLibraries.Authentication.Services.Token;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// Implementation of <seealso cref="IPackageRegistration"/>
    /// </summary>
    public sealed class PackageRegistration : IPackageRegistration
    {
        private readonly ICacheStorage _cacheStorage;
        private readonly IServiceConnectionFactory _serviceConnectionFactory;

        /// <summary>
        /// The key collection
        /// </summary>
        public KeyCollection Keys { get; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyConfig">Key config</param>
        /// <param name="cacheStorage">Cache storage service for use with a remote key access index</param>
        /// <param name="serviceConnectionFactory">Service connection factory</param>
        public PackageRegistration(IKeyConfig keyConfig, ICacheStorage cacheStorage, IServiceConnectionFactory serviceConnectionFactory)
        {
            Keys = keyConfig.KeyCollection;
            _cacheStorage = cacheStorage;
            _serviceConnectionFactory = serviceConnectionFactory;
        }


        /// <summary>
        /// <see cref="IPackageRegistration.RegisterPackage(MediaInfo, DEMPolicy, UserToken, Secret)"/>
        /// </summary>
        public void RegisterPackage(MediaInfo mediaInfo, DEMPolicy policy, UserToken token, Secret sessionToken)
        {
            // Merging the user's saved keys is done under a lock on the shared collection so
            // concurrent registrations don't add the same id twice.
            lock (Keys)
            {
                AddKeys(token.Username);
            }

            UploadMediaInfo(mediaInfo, policy, token, sessionToken);
        }


        // Load keys from user cache
        private void AddKeys(string upn)
        {
            // Reads the "keycache" item stored for this user, protected for the current user (MachineKey equals CurrentUser); a
            // null result means nothing is cached.
            var keys = _cacheStorage.Read<KeyCollection>(new CacheItem<KeyCollection>(upn, "keycache"), SecretProtection.MachineKey);
            if (keys != null)
            {
                foreach (var key in keys)
                {
                    // Keys already in memory take precedence over the stored copies with the same
                    // id.
                    if (Keys.FirstOrDefault(x => x.Id == key.Id) == null)
                    {
                        Keys.Add(key);
                    }
                }
            }
        }


        private void UploadMediaInfo(MediaInfo mediaInfo, DEMPolicy policy, UserToken token, Secret sessionToken)
        {
            // Descriptions longer than 200 characters are cut to their first 200 before upload;
            // the caller's MediaInfo is changed in place.
            if (!string.IsNullOrEmpty(mediaInfo.Properties.Description) && mediaInfo.Properties.Description.Length > 200)
            {
                mediaInfo.Properties.Description = mediaInfo.Properties.Description.Substring(0, 200);
            }

            using (IServiceConnection service = _serviceConnectionFactory.CreateServiceConnection(token.Username, sessionToken))
            {
                // GetKey runs before Register, so a missing key throws before anything is sent to
                // the server.
                var result = service.Register(mediaInfo.DEMType, mediaInfo.Id, mediaInfo.Properties, new SecretSerializerProtected(GetKey(mediaInfo, policy)), mediaInfo.Contents);
                // The cached key is removed only after Register returns; if Register throws, the
                // key stays in the cache.
                RemoveCachedKey(mediaInfo);

                result.Contents = mediaInfo.Contents;
            }
        }


        // Get the key to use for this media
        private Secret GetKey(MediaInfo mediaInfo, DEMPolicy policy)
        {
            DataExchangeMechanism demType = policy.FindDEM(mediaInfo.DEMType);

            // Non-plaintext mechanisms need the key that was cached for this media; plaintext ones
            // get a freshly generated packed key.
            if (!demType.IsPlaintext) // if it's plain text just use an empty secret
            {
                // If we're not doing plaintext key needs to exist
                KeyIdentifier id = MediaInfoToKeyIdentifier(mediaInfo);
                CachedKey key = Keys.GetKey(id);

                if (key == null)
                {
                    throw new System.InvalidOperationException("Failed to get key from the cache");
                }

                // A copy is returned so that disposing or removing the cached entry afterwards
                // leaves the uploaded secret intact.
                return key.Key.Copy();
            }

            return EncryptionKeyHelper.GeneratePackedKey(demType.GetEncryptionAlgorithm());
        }


        // Remove a key from the cache
        private void RemoveCachedKey(MediaInfo mediaInfo)
        {
            KeyIdentifier id = MediaInfoToKeyIdentifier(mediaInfo);
            Keys.Remove(id);
        }


        /// <summary>
        /// Helper method to get a key from media information
        /// </summary>
        public KeyIdentifier MediaInfoToKeyIdentifier(MediaInfo mi)
        {
            // Keys are identified by the media GUID alone.
            return new KeyIdentifier(mi.Id.MediaGuid);
        }
    }
}
