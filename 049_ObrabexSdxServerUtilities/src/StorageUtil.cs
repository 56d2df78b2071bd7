using System;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Server.Utilities.Config;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>Builds a storage from a location URI (file:///dir for a directory storage).</summary>
    public static class StorageUtil
    {
        public static IStorage Create(Uri location, IKeychain keychain)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            if (!location.IsFile)
                throw new NotSupportedException("Storage scheme '" + location.Scheme + "' is not supported.");

            var configuration = new StorageElement { Mode = StorageMode.Directory, Directory = location.LocalPath };
            return new StorageDirectory(configuration, GatewayStorageValueType.GetKnownTypes(), keychain);
        }
    }
}
