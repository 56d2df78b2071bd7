/*
 * Pools client channels for one service endpoint, bounding how many are leased at once and reusing
 * opened channels that come back before their idle expiry. ChannelPool.Create waits for a free
 * slot on a semaphore. Under a lock it then takes a still-valid idle channel or builds a new one
 * from the factory, wraps it in a PooledChannel and records it as leased. PooledChannel.Call runs
 * a delegate on the channel and, after timeout or communication errors, aborts and replaces the
 * channel before retrying. Disposing the wrapper hands it to ReturnProxy, which frees the slot and
 * requeues, drops or aborts the channel depending on its state.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.Collections.Generic;
using Obrabex.Sdx.Server.Utilities.Config;
using Obrabex.Common.Diagnostics;

using Configuration = Obrabex.Sdx.Server.Utilities.Config;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Wraps one channel for a single lease. With a null parent it works standalone: no retries
    /// happen, and Dispose closes the channel itself.
    /// </summary>
    public class PooledChannel<IChannel> :  IDisposable
        where IChannel : class 
    {
        IChannelPool<IChannel> _parent;
        
        IChannel _channel;
        readonly int _retryCount;
 
        public delegate void BeforeRequestDelegate(
            PooledChannel<IChannel> pool,
            IContextChannel channel);
        /// <summary>
        /// Set by the pool for each lease and cleared on Dispose; it is invoked before every
        /// attempt, retries included.
        /// </summary>
        BeforeRequestDelegate _beforeRequest;

        public PooledChannel(IChannelPool<IChannel> parent, IChannel initialChannel, int retryCount)
        {
            this._retryCount = retryCount;
            this._parent = parent;
            this._channel = initialChannel;
        }

        /// <summary>
        /// Needs a non-null parent, because the channel is requested from it.
        /// </summary>
        public PooledChannel(IChannelPool<IChannel> parent, int retryCount)
            : this(parent, parent.CreateChannel(), retryCount)
        { }

        /// <summary>
        /// Throws ObjectDisposedException after Dispose. Call reads the channel through this
        /// property, so a call on a disposed wrapper fails before the delegate runs and is not
        /// retried.
        /// </summary>
        public IChannel Channel
        { get { throwIfDisposed(); return _channel; } }

        internal void SetBeforeRequest(BeforeRequestDelegate callback)
        {
            _beforeRequest = callback;
        }

        #region CallOne/Many methods
        #region Non-void
        public T CallNoRetry<T>(Func<IChannel, T> todo)
        {
            return Call(0, todo);
        }

        public T Call<T>(Func<IChannel, T> todo)
        {
            return Call(_retryCount, todo);
        }

        /// <summary>
        /// retryCount counts extra attempts. With 2, the first failure checks 2 and leaves 1, the
        /// second checks 1 and leaves 0, and the third sees 0 and rethrows, so the delegate runs at
        /// most three times.
        /// </summary>
        public T Call<T>(int retryCount, Func<IChannel, T> todo)
        {
            while (true)
            {
                try
                {
                    // Reading the field into a local means the null check and the invocation use
                    // the same delegate, even if Dispose clears the field in between.
                    var cb = _beforeRequest;
                    // The cast throws InvalidCastException if the channel does not implement
                    // IContextChannel, and that exception is not retried.
                    if (cb != null) cb(this, (IContextChannel)Channel);

                    return todo(Channel);
                }
                catch (TimeoutException)
                {
                    if (retryCount-- <= 0) throw;
                    if (_parent == null) throw;
                }
                catch (FaultException)
                {
                    throw;
                }
                catch (CommunicationException)
                {
                    if (retryCount-- <= 0) throw;
                    if (_parent == null) throw;
                }

                // Reached only after a retryable failure: the broken channel is aborted and a
                // fresh one from the parent is used on the next pass.
                AbortAndReload(_parent.CreateChannel());
            }
        }
        #endregion

        public void CallNoRetry(Action<IChannel> todo)
        {
            Call(0, todo);
        }

        public void Call(Action<IChannel> todo)
        {
            Call(_retryCount, todo);
        }

        public void Call(int retryCount, Action<IChannel> todo)
        {
            // Wraps the action in a function that returns a dummy 0, so one retry loop serves both
            // the void and non-void forms.
            Call(retryCount, t => { todo(t); return 0; });
        }

        #endregion

        /// <summary>
        /// Abort tears the old channel down at once, without a graceful close that could block or
        /// throw on a faulted channel.
        /// </summary>
        public void AbortAndReload(IChannel channel)
        {
            throwIfDisposed();
            if (_channel != null) ((ICommunicationObject)_channel).Abort();
            _channel = channel;
        }

        #region IDispose
        /// <summary>
        /// The finalizer path only marks the wrapper disposed; the channel is neither returned nor
        /// closed there.
        /// </summary>
        ~PooledChannel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        bool _disposed = false;

        void throwIfDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().ToString());
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (_disposed) return;
            _beforeRequest = null;
            
            if (disposing)
            {
                // PooledChannel from pool
                if (_parent != null)
                {
                    // ReturnProxy reads the Channel property, which throws once _disposed is set,
                    // so this call must come before the flag is set below.
                    _parent.ReturnProxy(this);
                }
                else
                {
                    // PooledChannel not from pool - its own communication object
                    ICommunicationObject co = _channel as ICommunicationObject;
                    if (co != null)
                    {
                        try
                        {
                            // Close can fail on a faulted channel. Communication and timeout
                            // errors fall back to Abort and are swallowed; any other error aborts
                            // and is rethrown.
                            co.Close();
                        }
                        catch (CommunicationException)
                        {
                            co.Abort();
                        }
                        catch (TimeoutException)
                        {
                            co.Abort();
                        }
                        catch (Exception)
                        {
                            co.Abort();
                            throw;
                        }
                    }
                }
            }
            _disposed = true;
        }
        #endregion
    }

    public class ChannelPool<IChannel> :
        IChannelPool<IChannel>, IDisposable
        where IChannel : class 
    {
        /// <summary>
        /// Static fields of a generic class are per closed type, so every pool for the same channel
        /// type shares this trace source.
        /// </summary>
        static TraceSourceEx s_trace = TraceSourceEx.Create("Utilities.ProxyPool", typeof(SquareTraceConvertor));

        string _tracePrefix;
        protected ChannelFactory<IChannel> Factory;
        /// <summary>
        /// Null when the configured pool size is zero or less, which turns reuse off.
        /// </summary>
        Queue<UnusedProxyStorage> _poolUnused = null;      // Channels that returned to pool, but can be used still.
        /// <summary>
        /// Leases handed out and not yet returned; ReturnProxy ignores any wrapper not in this set.
        /// </summary>
        HashSet<PooledChannel<IChannel>> _poolWild;        // Channels in use.
        object _locker = new object();

        // These variables are configurable
        Semaphore _semaphore;
        readonly int _poolSize;
        readonly int _retryCount;

        TimeSpan _waitEntryTimeout;
        /// <summary>
        /// When true, the whole pool disposes itself after the first lease is returned.
        /// </summary>
        readonly bool _selfDestructOnReturn;
        readonly TimeSpan _autoCloseTimeout;
        
        string _uri;

        /// <summary>
        /// Settings are taken from the first entry whose EndpointAddress wildcard matches the
        /// endpoint URI, then from the entry keyed "*", then from the entry keyed "", then from
        /// defaults. With no config section the collection is empty.
        /// </summary>
        internal ChannelPool(ChannelFactory<IChannel> factory, bool selfDestructOnReturn)
        {
            var configCollection =
                (ConfigurationSectionWithGetSection<ChannelManagerSection>.DefaultSectionOrNull != null)
                    ? ConfigurationSectionWithGetSection<ChannelManagerSection>.DefaultSectionOrNull.PoolConfig
                    : new ChannelPoolConfigurationEntries();

            // The hash code tells pools apart in trace output.
            _tracePrefix = string.Format("Pool({0}).", GetHashCode());
            _selfDestructOnReturn = selfDestructOnReturn;
            _uri = factory.Endpoint.Address.Uri.ToString();

            var config = configCollection.Cast<ChannelPoolConfigurationEntry>().FirstOrDefault(p => Wildcard.IsMatch(_uri, p.EndpointAddress));
            if (config == null)
                config = configCollection["*"];
            if (config == null)
                config = configCollection[""];
            if (config == null)
                config = new ChannelPoolConfigurationEntry();

            _waitEntryTimeout = config.WaitEntryTimeout;
            _autoCloseTimeout = config.CloseTimeout;
            _poolSize = config.PoolSize;
            _retryCount = config.RetryCount;
            
            this.Factory = factory;
            _poolWild = new HashSet<PooledChannel<IChannel>>();

            s_trace.Trace(
                ChannelPoolEvents.PoolCreated5,
                _tracePrefix,
                typeof(IChannel).Name,
                _uri,
                config.PoolSize,
                _autoCloseTimeout.ToString(),
                _waitEntryTimeout.ToString());

            // With a size of 5 the semaphore starts with 5 free slots, so a sixth concurrent
            // Create waits up to _waitEntryTimeout. A size of zero or less sets no limit.
            if (_poolSize > 0)
            {
                _poolUnused = new Queue<UnusedProxyStorage>(_poolSize);
                _semaphore = new Semaphore(_poolSize, _poolSize);
            }
        }

        public T CallNoRetry<T>(Func<IChannel, T> todo)
        {
            return Call(0, todo);
        }

        public T Call<T>(Func<IChannel, T> todo)
        {
            return Call(_retryCount, todo);
        }

        /// <summary>
        /// Leases a channel for one call; the using block returns it even when the delegate throws.
        /// </summary>
        public T Call<T>(int retryCount, Func<IChannel, T> todo)
        {
            using (var channel = Create())
            {
                return channel.Call(retryCount, todo);
            }
        }

        public void CallNoRetry(Action<IChannel> todo)
        {
            Call(0, todo);
        }

        public void Call(Action<IChannel> todo)
        {
            Call(_retryCount, todo);
        }

        public void Call(int retryCount, Action<IChannel> todo)
        {
            using (var channel = Create())
            {
                channel.Call(retryCount, todo);
            }
        }

        public PooledChannel<IChannel> Create()
        {
            return Create(null);
        }

        /// <summary>
        /// The callback is attached to the lease and runs before each attempt made through it.
        /// </summary>
        public PooledChannel<IChannel> Create(PooledChannel<IChannel>.BeforeRequestDelegate beforeCall)
        {
            throwIfDisposed();
            if (_semaphore != null)
            {
                // If no slot frees within _waitEntryTimeout, a TimeoutException is thrown. The
                // call wrappers raise it before the retry loop starts, so it is never retried.
                if (!_semaphore.WaitOne(_waitEntryTimeout, false))
                {
                    var exception = s_trace.Format(
                    ChannelPoolEvents.PoolTimeout2,
                        typeof(IChannel).Name,
                        _waitEntryTimeout.ToString());
                    s_trace.Trace(
                        ChannelPoolEvents.PoolTimeout2,
                        _tracePrefix,
                        exception);
                    throw new TimeoutException(exception);
                }
            }

            lock (_locker)
            {
                try
                {
                    // Find channel in unused proxies or create new
                    PooledChannel<IChannel> newProxy = null;
                    // Idle channels are taken oldest first. Expired or broken ones are closed or
                    // aborted and dropped until a valid one is found or the queue is empty.
                    while (_poolUnused!=null && _poolUnused.Count > 0)
                    {
                        var channelHelper = _poolUnused.Dequeue();
                        if (channelHelper.ValidateOrDispose())
                        {
                            newProxy = new PooledChannel<IChannel>(this, channelHelper.Proxy, _retryCount);
                            break;
                        }
                    }
                    if (newProxy == null)
                    {
                        // The cast is needed because CreateChannel is implemented explicitly.
                        IChannel proxy = ((IChannelPool<IChannel>)this).CreateChannel();
                        newProxy = new PooledChannel<IChannel>(this, proxy, _retryCount);
                    }

                    // Runs under the same lock as ReturnProxy, so the set stays consistent.
                    _poolWild.Add(newProxy);
                    newProxy.SetBeforeRequest(beforeCall);
                    return newProxy;
                }
                catch (Exception)
                {
                    // Releases the slot taken above, so a failed creation does not permanently
                    // shrink the pool's capacity.
                    if (_semaphore != null)
                        _semaphore.Release();
                    throw;
                }
            }
        }

        void IChannelPool<IChannel>.ReturnProxy(PooledChannel<IChannel> pooledProxy)
        {
            lock (_locker)
            {
                // Wrappers that are unknown or already returned do nothing, so returning twice
                // never releases the semaphore twice.
                if (_poolWild.Contains(pooledProxy))
                {
                    try
                    {
                        _poolWild.Remove(pooledProxy);

                        ICommunicationObject co = pooledProxy.Channel as ICommunicationObject;
                        if (co != null)
                        {
                            // Opened channels are queued for reuse with a fresh expiry. Channels
                            // still in the Created state are neither queued nor aborted. Any other
                            // state, such as Faulted, is aborted.
                            switch (co.State)
                            {
                                case CommunicationState.Opened:
                                    var poolUnused = _poolUnused;
                                    // With no reuse queue this returns early, but the finally
                                    // block still runs.
                                    if (poolUnused == null)
                                        return;
                                    poolUnused.Enqueue(new UnusedProxyStorage(pooledProxy.Channel, _autoCloseTimeout));
                                    break;
                                
                                case CommunicationState.Created:
                                    break;
                                default:
                                    co.Abort();
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        // Inside finally, so the slot is released even if Abort throws.
                        if (_semaphore != null)
                            _semaphore.Release();

                        if (_selfDestructOnReturn)
                        {
                            // A single-use pool disposes itself once its lease comes back, which
                            // also disposes any other leases still out and closes the factory.
                            Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds one idle channel with an expiry time set when it is returned.
        /// </summary>
        class UnusedProxyStorage
        {
            IChannel _proxy;
            DateTime _expiration;
            public UnusedProxyStorage(IChannel proxy, TimeSpan entryTimeout)
            {
                _proxy = proxy;
                // The expiry is in UTC. With a 30-second close timeout, the channel becomes
                // invalid 30 seconds after it is returned.
                _expiration = DateTime.UtcNow + entryTimeout;
            }

            public bool HasExpired
            {
                get { return DateTime.UtcNow > _expiration; }
            }

            public IChannel Proxy
            {
                get { return _proxy; }
            }

            /// <summary>
            /// Returns true only for an opened channel that has not expired. It closes expired
            /// channels, aborts any not already closed, and clears the stored proxy before
            /// returning false. An unexpected exception aborts the channel and propagates out of
            /// Create, whose catch releases the slot.
            /// </summary>
            internal bool ValidateOrDispose()
            {
                ICommunicationObject co = _proxy as ICommunicationObject;
                if (co != null)
                {
                    try
                    {
                        switch (co.State)
                        {
                            case CommunicationState.Opened:
                                if (!HasExpired) return true;
                                _proxy = null;
                                co.Close();
                                break;
                            case CommunicationState.Closed:
                                break;
                            default:
                                co.Abort();
                                break;
                        }
                    }
                    catch (CommunicationException)
                    {
                        co.Abort();
                    }
                    catch (TimeoutException)
                    {
                        co.Abort();
                    }
                    catch (Exception)
                    {
                        co.Abort();
                        throw;
                    }
                }
                _proxy = null;
                return false;
            }
        }


        #region IDispose
        /// <summary>
        /// Even on the finalizer path, the semaphore handle is still closed below.
        /// </summary>
        ~ChannelPool()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        bool _disposed = false;

        void throwIfDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().ToString());
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                if (s_trace.IsEnabled())
                {
                    s_trace.Trace(
                        ChannelPoolEvents.PoolDisposed2,
                        _tracePrefix, 
                        typeof(IChannel).Name);
                }

                // Any exception during shutdown is swallowed, which skips the remaining cleanup
                // steps. The semaphore is still closed and the pool is still marked disposed.
                try
                {
                    // Close used channels
                    if (_poolWild != null)
                    {
                        // A snapshot is needed because each Dispose calls ReturnProxy, which
                        // removes the wrapper from this set while the loop runs.
                        foreach (var proxy in _poolWild.ToList())
                        {
                            proxy.Dispose();
                        }
                    }
                    _poolWild = null;

                    if (_poolUnused != null)
                    {
                        // Abort unused
                        foreach (var proxy in _poolUnused)
                        {
                            // Idle channels are aborted rather than closed.
                            if (proxy != null)
                            {
                                if (proxy.Proxy != null)
                                    ((ICommunicationObject)proxy.Proxy).Abort();
                            }
                        }
                    }
                    _poolUnused = null;

                    Factory.Close();
                    Factory = null;
                }
                catch (Exception)
                {
                    // brush aside
                }
            }
            // This runs outside the disposing branch, so the semaphore is released on the
            // finalizer path too.
            if (_semaphore != null)
            {
                _semaphore.Close();
                _semaphore = null;
            }
            _disposed = true;
        }
        #endregion

        /// <summary>
        /// Reached only through the interface; Create and PooledChannel both use it to get fresh
        /// channels from the factory.
        /// </summary>
        IChannel IChannelPool<IChannel>.CreateChannel()
        {
            return Factory.CreateChannel();
        }
    }
}
