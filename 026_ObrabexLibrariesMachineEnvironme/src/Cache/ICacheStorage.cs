/*
 * Defines typed cache storage: reading, writing, deleting and listing items by user and name, plus
 * the folders and host that decide where files live. Write defaults to user-scope protection.
 */
using System.Collections.Generic;
using Obrabex.Common.Crypto;

namespace Obrabex.Libraries.MachineEnvironments.Cache
{
    public interface ICacheStorage
    {
        T Read<T>(CacheItem<T> item, SecretProtection protection) where T : class;
        bool Write<T>(CacheItem<T> item, SecretProtection protection = SecretProtection.ScopeUser);
        bool Delete<T>(CacheItem<T> item);
        IEnumerable<T> ListFiles<T>(CacheItem<T> item) where T : class;
        string TargetFolder { get; set; }
        string AlternativeFolder { get; set; }
        string EsiHost { get; }
    }
}
