/*
 * Provides a keyed object cache with expiry over a pluggable backend. SimpleCacheDictionaryBackend
 * stores entries in a TimedCache. SimpleCache places a prefix, built from an id and a generation
 * counter, before every key, so Clear only moves to a new prefix and leaves old entries in the
 * backend until they expire. The Get overloads rethrow stored exceptions and can fill a missing
 * entry through a retrieve delegate.
 */
using System;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities;

/// <summary>
/// A simple cache using a dictionary as the backing store
/// </summary>
public class SimpleCacheDictionaryBackend : ISimpleCacheBackend
{
    private readonly TimedCache<string, object>    _cache;

    public SimpleCacheDictionaryBackend(TimeSpan defaultTtl)
    {
        _cache = new TimedCache<string, object>(defaultTtl);
    }

    public object Get(string key)
    {
        return _cache.Get(key, null);
    }
    /// <summary>
    /// The priority argument is accepted but not passed to the timed cache.
    /// </summary>
    public void Insert(string key, object value, DateTime absoluteExpiration, CachePriority priority)
    {
        _cache.Put(key, value, absoluteExpiration);
    }
    public void Remove(string key)
    {
        _cache.Remove(key);
    }
}

/// <summary>
/// A simple cache which allow to clear only the items which have been inserted via this instance
/// </summary>
public class SimpleCache : ISimpleCache
{
    /// <summary>
    /// Each access builds a new instance with no backend and a zero lifetime, so inserts are
    /// dropped and lookups return default.
    /// </summary>
    public  static    SimpleCache      Null => new SimpleCache(null, "", TimeSpan.Zero);

    private string                     _prefix;
    /// <summary>
    /// The counter starts at the current UTC millisecond, from 0 to 999, and is incremented before
    /// first use by the constructor's call to Clear.
    /// </summary>
    private int                        _generation   = DateTime.UtcNow.Millisecond;
    private readonly TimeSpan          _ttl;
    private readonly string            _id;
    private readonly ISimpleCacheBackend       _cache;
    private readonly RunAtMostOne<string>   _rmo  = new RunAtMostOne<string>(null);

    public SimpleCache(ISimpleCacheBackend baseCache, string id, TimeSpan defaultTtl)
    {
        _cache = baseCache;
        _id    = id;
        _ttl   = defaultTtl;

        Clear();
    }

    public ISimpleCache CreateSimilar(string id)
    {
        // The new cache shares the backend and default lifetime; for example, with id "child" on a
        // cache with id "root" the new id is "child.root".
        return new SimpleCache(_cache, id + "." + _id, _ttl);
    }

    public void Clear()
    {
        // For example, id "users" at generation 5 becomes "users[00000006]", and key "a" is then
        // stored as "users[00000006]a".
        _prefix = _id + "[" + Interlocked.Increment(ref _generation).ToString("x8", CultureInfo.InvariantCulture) + "]";
    }

    public void Insert(string key, object data, TimeSpan? ttl = null, CachePriority? priority = null)
    {
        var    to = ttl ?? _ttl;
        // A zero or negative lifetime, explicit or default, means the value is not stored at all.
        if (to <= TimeSpan.Zero)  return;
        _cache?.Insert(_prefix + key, data, DateTime.UtcNow.Add(to), priority.GetValueOrDefault());
    }
    public void Remove(string key)
    {
        _cache?.Remove(_prefix + key);
    }

    public T Get<T>(string key)
    {
        var    o = _cache?.Get(_prefix + key);   // could be Exception or ExceptionDispatchInfo
        throwIfException<T>(o);
        return (o is T t) ? t : default(T);
    }

    public T Get<T>(string key, Func<T> retrieve, TimeSpan? ttl = null, CachePriority? priority = null)
    {
            var    o = _cache?.Get(_prefix + key);   // could be Exception or ExceptionDispatchInfo
                   throwIfException<T>(o);
            if (o is T t)  return t;
            // Retrieval happens only when nothing is stored; a stored value of another type
            // returns default without calling retrieve.
            if (o == null && retrieve != null)
            {
                return _rmo.Run(_prefix + key, () => 
                    { 
                        var tt = retrieve();
                        // A null result is not cached, so the next lookup calls retrieve again.
                        if (tt != null)  Insert(key, tt, ttl, priority);
                        return tt; });
            }

            return default(T);
    }

    public Task<T> GetAsync<T>(string key, Func<Task<T>> retrieve = null, TimeSpan? ttl = null, CachePriority? priority = null)
    {
            var    o = _cache?.Get(_prefix + key);   // could be Exception or ExceptionDispatchInfo
                   throwIfException<T>(o);
            if (o is T t)  return Task.FromResult(t);
            if (o == null && retrieve != null)
            {
                return _rmo.RunAsync(_prefix + key, async () =>
                {
                    var tt = await retrieve();
                    if (tt != null)  Insert(key, tt, ttl, priority);
                    return tt;
                });
            }

            return Task.FromResult<T>(default(T));
    }

    private void throwIfException<T>(object obj)
    {
        // A stored exception is thrown unless the caller asked for an exception type, and
        // ExceptionDispatchInfo.Throw keeps the original stack trace.
        if (obj != null  &&  obj is Exception x  &&  !typeof(Exception).IsAssignableFrom(typeof(T)))  throw x;
        if (obj != null  &&  obj is ExceptionDispatchInfo edi  &&  !typeof(ExceptionDispatchInfo).IsAssignableFrom(typeof(T)))  edi.Throw();
    }
}
