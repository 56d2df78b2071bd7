/*
 * Sends and receives batches of named notifications as signed, encrypted UDP packets, either point
 * to point or over multicast. Open parses the address strings into HostAndPort entries and starts
 * one sending thread plus one listening thread per listen address. All of these threads stop on
 * the same _shutdown event. Notify only enqueues. The sending thread drains _sendQueue into
 * packets via getNewDataMessage and sends each packet through a SenderUdpClients set. Listening
 * threads verify and decode incoming packets, drop repeated packet ids, may forward a packet once
 * to the local multicast groups, and hand the notifications to registered handlers on the thread
 * pool. Network address or availability changes rebuild all threads through reopen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Open must be called before Notify or PendingMessagesCount, because _sendQueue is only
    /// created there. Dispose and the finalizer both run closeInternal, which joins the worker
    /// threads.
    /// </summary>
    public class SyncClient : IDisposable, ISyncClient
    {
        /// <summary>
        /// Serializes reopen, which can be entered from Open and also from NetworkChange events
        /// raised on other threads.
        /// </summary>
        private readonly object _reopenLock = new object();

        #region . Enums .

        /// <summary>
        /// Codes start at 30000 and rise by one. Each name's trailing digit equals the argument
        /// count given in its TraceEventFormat attribute.
        /// </summary>
        public enum ECode
        {
            [TraceEventFormat(TraceEventType.Start, @"Listening for notifications at [{0}]", 1)]
            Started1 = 30000,

            [TraceEventFormat(TraceEventType.Stop, @"Stopped listening for notifications at [{0}]", 1)]
            Stopped1,

            [TraceEventFormat(TraceEventType.Error, @"Failed to start listener. Error: [{0}]", 1)]
            FailedToStartListener1,

            [TraceEventFormat(TraceEventType.Error, @"An error occurred while listening. Error: [{0}]", 1)]
            ListeningError1,

            [TraceEventFormat(TraceEventType.Information, @"Notification is not understood. Error: [{0}]", 1)]
            NotificationNotUnderstood1,

            [TraceEventFormat(TraceEventType.Verbose, @"Sent [{0}] notifications. Extra servers: [{1}]. Pending messages [{2}]", 3)]
            SentSuccessfully3,

            [TraceEventFormat(TraceEventType.Warning, @"Failed to sending notifications to [{0}]. Error: [{1}]", 2)]
            FailedToSend2,

            [TraceEventFormat(TraceEventType.Error, @"Failed to connect to [{0}]. Error: [{1}]", 2)]
            FailedToConnect2,

            [TraceEventFormat(TraceEventType.Warning, @"Too many notifications [{0}] in the queue, message lost.", 1)]
            TooManyNotification1,

            [TraceEventFormat(TraceEventType.Information, @"Notification [{0}] queued.", 1)]
            NotificationQueued1,

            [TraceEventFormat(TraceEventType.Information, @"Invalid notification received from [{0}]. Error: [{1}]", 2)]
            InvalidNotificationReceived2,

            [TraceEventFormat(TraceEventType.Verbose, @"Processing notification [{0}]", 1)]
            ProcessingNotification1,

            [TraceEventFormat(TraceEventType.Verbose, @"Failed to process notification [{0}]. Error: [{1}]", 2)]
            FailedToProcess2,

            [TraceEventFormat(TraceEventType.Information, @"Received [{0}] notification messages", 1)]
            ReceivedStats1,

            [TraceEventFormat(TraceEventType.Start, @"Received [{0}] bytes from [{1}]", 2)]
            ReceivedData2,

            [TraceEventFormat(TraceEventType.Information, @"Opening connection. Reason:[{0}] Network adapters: [{1}]", 2)]
            Opening2,

            [TraceEventFormat(TraceEventType.Start, @"Retransmitted [{0}] bytes (type [{1}]) received from [{2}] to [{3}]", 4)]
            Retransmit4,
        }

        #endregion
        #region . Variables .

        /// <summary>
        /// Set once Dispose has run. Open and Notify then throw ObjectDisposedException.
        /// </summary>
        private bool _disposed;
        private Thread _sendingThread;
        private readonly List<Thread> _listeningThreads = new List<Thread>();
        /// <summary>
        /// Created in Open. It also serves as the lock for every queue access, shared by Notify,
        /// PendingMessagesCount and getNewDataMessage on the sending thread.
        /// </summary>
        private Queue<SyncNotification> _sendQueue;
        /// <summary>
        /// Set by Notify to wake the sending thread. Reset by the sending thread only when it finds
        /// the queue empty, so a notification added during a send is not missed.
        /// </summary>
        private ManualResetEvent _newData = new ManualResetEvent(false);
        /// <summary>
        /// Starts set, because nothing is queued yet. Notify resets it and the sending thread sets
        /// it again once the queue drains.
        /// </summary>
        private ManualResetEvent _queueEmpty = new ManualResetEvent(true);
        /// <summary>
        /// A new event is created for each reopen and closed by closeInternal. Every worker thread
        /// of that cycle polls or waits on it to know when to exit.
        /// </summary>
        private ManualResetEvent _shutdown;
        private readonly ITraceSource<ECode> _trace;
        private readonly IKeyring _keyring;
        /// <summary>
        /// Throttles the overflow warning in Notify to at most one trace per 2000 ms. It is null
        /// until the first overflow.
        /// </summary>
        private Stopwatch _overflow;
        /// <summary>
        /// Remembers the last 1024 packet ids, so copies of a packet arriving by several paths,
        /// including forwarded ones, are processed only once.
        /// </summary>
        private readonly DuplicateSuppressor<ulong> _duplicate = new DuplicateSuppressor<ulong>(1024);
        /// <summary>
        /// Handlers keyed by event name, with "*" receiving every event. A value may be a combined
        /// delegate or null after all handlers were removed.
        /// </summary>
        private readonly Dictionary<string, EventHandler<SyncNotificationEventArgs>> _listeners = new Dictionary<string, EventHandler<SyncNotificationEventArgs>>();

        #endregion
        #region . Private Classes .

        /// <summary>
        /// A UdpClient that carries the HostAndPort it targets and whether it sends to a listen
        /// group of this client itself.
        /// </summary>
        private class UdpClientEx : UdpClient
        {
            // ReSharper disable once InconsistentNaming
            public HostAndPort Host;
            /// <summary>
            /// True for sockets created from _sendSelf. The sending thread leaves the forwarding
            /// byte unset for these sockets.
            /// </summary>
            public bool SelfSend;
            public UdpClientEx()
            {
            }
        }

        /// <summary>
        /// A set of sending sockets, rebuilt from host lists by the sending and listening threads.
        /// Closing disposes every socket, ignores any errors and empties the list.
        /// </summary>
        private class SenderUdpClients : List<UdpClientEx>, IDisposable
        {
            private SyncClient _client;

            public SenderUdpClients(SyncClient client)
            {
                _client = client;
            }

            public void Dispose()
            {
                Close();
            }

            public void Close()
            {
                foreach (var item in this)
                {
                    try
                    {
                        item.Dispose();
                    }
                    catch
                    {
                    }
                }

                Clear();
            }

            /// <summary>
            /// Creates and configures one socket for host. On any failure it traces
            /// FailedToConnect2 and adds nothing, so one bad host does not stop the others.
            /// </summary>
            public void Add(HostAndPort host, short ttl, bool isSelf)
            {
                try
                {

                    var item = new UdpClientEx
                    {
                        ExclusiveAddressUse = false,
                        MulticastLoopback = true,
                        Ttl = ttl,
                        SelfSend = isSelf,
                        Host = host,
                    };

                    // ReuseAddress lets several sockets, including the listening socket, bind the
                    // same local address and port.
                    item.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                    item.Client.SendTimeout = 3000;

                    // Special bind for hard-interfaces: LinuxMint, docker, all-in-one-systems
                    // sockets are not binded to only one IP but to all available IPs. Binding works for a udp client.
                    if (!host.BaseAddress.Equals(IPAddress.Any))
                    {
                        // Binds to the selected local address and, here, to the destination port
                        // as well, so the datagram leaves from that interface. Send then addresses
                        // this socket explicitly.
                        item.Client.Bind(new IPEndPoint(host.BaseAddress, host.Port));
                    }
                    else
                    {
                        // Resolve DNS or only IP
                        item.Connect(host.Host, host.Port);
                    }

                    // Calls the List<UdpClientEx>.Add overload, not this method.
                    Add(item);
                }
                catch (Exception e)
                {
                    _client._trace?.Trace(ECode.FailedToConnect2, host, e);
                }
            }

            /// <summary>
            /// Sends message on every socket and returns true if at least one send succeeded. Each
            /// failure is traced and the loop moves on to the next socket.
            /// </summary>
            public bool Send(byte[] message, Action<UdpClientEx, byte[]> beforeSend)
            {
                var result = false;
                foreach (var send in this)
                {
                    // beforeSend may change message in place. The same array goes to every later
                    // socket, so a change made for one socket also stays in place for the sockets
                    // that follow it.
                    beforeSend?.Invoke(send, message);

                    try
                    {
                        // Special bind for hard-interfaces: LinuxMint, docker, all-in-one-systems
                        // sockets are not binded to only one IP but to all available IPs
                        if (!send.Host.BaseAddress.Equals(IPAddress.Any))
                        {
                            // Address is null when Host is a DNS name. In that case the UdpClient
                            // overload that takes a hostname resolves it for each send.
                            if (send.Host.Address != null)
                            {
                                send.Send(message, message.Length, new IPEndPoint(send.Host.Address, send.Host.Port));
                            }
                            else
                            {
                                send.Send(message, message.Length, send.Host.Host, send.Host.Port);
                            }
                        }
                        else
                        {
                            // Send to connected peer
                            send.Send(message, message.Length);
                        }

                        // A single successful socket is enough to report success for the whole
                        // call.
                        result = true;
                    }
                    catch (Exception e)
                    {
                        _client._trace?.Trace(ECode.FailedToSend2, send.Client.LocalEndPoint, e);
                    }
                }

                return result;
            }
        }

        #endregion
        #region . Public interface .

        /// <summary>
        /// A null or empty name registers for all events under "*". A second handler for the same
        /// name is merged into the existing delegate rather than replacing it.
        /// </summary>
        public void RegisterNotification(string eventName, EventHandler<SyncNotificationEventArgs> notificationReceiver)
        {
            eventName = string.IsNullOrEmpty(eventName) ? "*" : eventName;

            lock (_listeners)
            {
                if (!_listeners.ContainsKey(eventName))
                {
                    _listeners.Add(eventName, notificationReceiver);
                }
                else
                {
                    // Delegate.Combine keeps invocation order, so handlers for one name run in the
                    // order they were registered.
                    _listeners[eventName] = (EventHandler<SyncNotificationEventArgs>) Delegate.Combine(_listeners[eventName], notificationReceiver);
                }
            }
        }

        public void UnregisterNotification(string eventName, EventHandler<SyncNotificationEventArgs> notificationReceiver)
        {
            eventName = string.IsNullOrEmpty(eventName) ? "*" : eventName;

            lock (_listeners)
            {
                if (_listeners.ContainsKey(eventName))
                {
                    // If the last handler is removed, Delegate.Remove returns null and the key
                    // stays with a null value. Dispatch skips it through l?.Invoke.
                    _listeners[eventName] = (EventHandler<SyncNotificationEventArgs>) Delegate.Remove(_listeners[eventName], notificationReceiver);
                }
            }
        }

        /// <summary>
        /// Read only when Open creates the queue, and checked on every Notify. Notify drops the
        /// oldest entry only once the count already exceeds this value, so up to MaxSendQueueLength
        /// + 1 items can be pending.
        /// </summary>
        public int MaxSendQueueLength { get; set; } = 2000;

        // Max size 1300, its only 1472-IP header-Ethernet header, but just to be sure
        public int MaxPacketLength { get; set; } = 1200;

        // How long the sender waits between sends to collect more events
        public TimeSpan DelayBetweenSends { get; set; } = TimeSpan.FromMilliseconds(30);

        // When listening failed, retry after the specified amount of time
        public TimeSpan DelayBetweenListeningErrors { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// The keyring encrypts, decrypts, signs and verifies every packet. Without a trace source,
        /// all tracing is skipped.
        /// </summary>
        public SyncClient(IKeyring keyring, ITraceSource<ECode> trace = null)
        {
            _keyring = keyring;
            _trace = trace;
        }

        /// <summary>
        /// Builds the keyring from keyChain with keytag. A trace source is created only when
        /// logSource is not null.
        /// </summary>
        public SyncClient(IKeychain keyChain, string keytag, string logSource)
            : this(keyChain.CreateKeyring(keytag), logSource == null ? null : TraceSourceEx.Create<ECode>(logSource, typeof(SquareTraceConvertor), null))
        {
        }

        ~SyncClient()
        {
            Dispose(false);
        }

        private string _remoteAddresses;
        private string _listenAddresses;
        private int _defaultPort;
        private short _ttl;

        /// <summary>
        /// Stops any running threads, stores the configuration that reopen and the address parsers
        /// read, and starts again. ttl is narrowed to short and is used both as the multicast TTL
        /// and as the group-join argument.
        /// </summary>
        public void Open(string listenAddresses, string remoteAddresses, int defaultPort, int ttl = 2)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            Close();

            _listenAddresses = listenAddresses;
            _remoteAddresses = remoteAddresses;
            _ttl = (short) ttl;
            _defaultPort = defaultPort;

            // A new queue means that notifications still pending from an earlier Open are
            // discarded.
            _sendQueue = new Queue<SyncNotification>(MaxSendQueueLength);

            reopen("Initial");
        }

        /// <summary>
        /// Queues one notification for the sending thread and returns true, even when the queue was
        /// full and the oldest entry had to be dropped. EventName must not be null, because it is
        /// written to the packet.
        /// </summary>
        public bool Notify(SyncNotification notification)
        {
            if (notification == null || notification.EventName == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            lock (_sendQueue)
            {
                // Overflow drops the oldest notification. For example, with the default 2000 and
                // 2001 items pending, the next call removes one item and adds one, leaving 2001.
                if (_sendQueue.Count > MaxSendQueueLength)
                {
                    if (_overflow == null || _overflow.ElapsedMilliseconds > 2000)
                    {
                        _trace?.Trace(ECode.TooManyNotification1, _sendQueue.Count);
                        _overflow = Stopwatch.StartNew();
                    }

                    _sendQueue.Dequeue();
                }

                _sendQueue.Enqueue(notification);
                // Resets QueueEmpty before the sender is woken, so a caller waiting on it cannot
                // see a stale signal for this item.
                _queueEmpty.Reset();

                if (_trace != null && _trace.IsEnabled(ECode.NotificationQueued1))
                {
                    _trace.Trace(ECode.NotificationQueued1, notification);
                }

                // Setting _newData under the queue lock pairs with the sender's check-and-reset
                // under the same lock, so a wake-up cannot be lost between the two.
                _newData.Set();
                return true;
            }
        }

        public int PendingMessagesCount
        {
            get
            {
                lock (_sendQueue)
                {
                    return _sendQueue.Count;
                }
            }
        }

        /// <summary>
        /// Reports whether a sending thread exists. It turns true inside reopen and false once
        /// closeInternal has joined the sending thread.
        /// </summary>
        public bool IsOpen => _sendingThread != null;

        /// <summary>
        /// Close is a no-op when nothing was opened. Dispose, by contrast, calls closeInternal
        /// directly.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                closeInternal();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops the threads before the wait handles are closed and nulled, because the sending
        /// thread waits on and sets those handles. Exceptions are swallowed, so _disposed may stay
        /// false if an earlier step throws.
        /// </summary>
        protected virtual void Dispose(bool dispose)
        {
            try
            {
                closeInternal();
                _newData?.Close();
                _queueEmpty?.Close();
                _queueEmpty = null;
                _newData = null;
                _disposed = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets callers wait until the sending thread has drained everything queued so far. It
        /// becomes null after Dispose.
        /// </summary>
        public WaitHandle QueueEmpty => _queueEmpty;

        #endregion
        #region . From here on: private area .

        /// <summary>
        /// Stops the current threads, rebuilds _sendHosts and _sendSelf from the stored address
        /// strings against the interfaces that are currently up, then starts new threads and
        /// resubscribes to network change events. The network event handlers run this again
        /// whenever the network changes.
        /// </summary>
        private void reopen(string reason)
        {
            lock (_reopenLock)
            {
                Close();

                // Only interfaces that are up and support IPv4 are used, both for CIDR expansion
                // of addresses and for the Opening2 trace.
                var nit = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.Supports(NetworkInterfaceComponent.IPv4)).ToArray();

                _trace?.Trace(ECode.Opening2, reason, string.Join(";", nit.Select(x => x.GetIPProperties().UnicastAddresses.FirstOrDefault(y => y.Address.AddressFamily == AddressFamily.InterNetwork)).Where(x => x != null).Select(x => x.Address.ToString()).ToArray()));

                // Created before any thread starts, because the sending thread captures this
                // instance in its wait array.
                _shutdown = new ManualResetEvent(false);

                // Create destination enpoints and clients
                _sendHosts.Clear();
                // Remote addresses become the destinations for every outgoing packet. Their
                // sockets are bound or connected later, inside the sending thread.
                _sendHosts.AddRange(parseAddresses(_remoteAddresses, nit).Distinct());

                _sendSelf.Clear();
                foreach (var host in parseAddresses(_listenAddresses, nit).Distinct())
                {
                    var item = host;
                    var thread = new Thread(o => listeningThread(item))
                    {
                        Name = @"SyncClient:Listening:" + host,
                        IsBackground = true,
                    };

                    _listeningThreads.Add(thread);

                    // A multicast listen address without the "!" prefix is also a send target.
                    // Local peers listening on the same group then receive what this client sends,
                    // and the same list is used when forwarding.
                    if (host.IsMulticast && host.IsSelfSend)
                    {
                        _sendSelf.Add(host);
                    }
                }

                _sendingThread = new Thread(sendingThread)
                {
                    Name = @"SyncClient:Sending",
                    IsBackground = true,
                };

                // The sending thread starts before the listeners, and all threads are background
                // threads, so they do not keep the process alive.
                _sendingThread.Start();

                foreach (var thread in _listeningThreads)
                {
                    thread.Start();
                }

                // closeInternal removes these subscriptions, so each reopen subscribes exactly
                // once after the Close at its start.
                NetworkChange.NetworkAddressChanged += onNetworkChangeOnNetworkAddressChanged;
                NetworkChange.NetworkAvailabilityChanged += onNetworkAvailabilityChanged;
            }
        }

        private void onNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            reopen("NetAvail:" + e.IsAvailable);
        }

        private void onNetworkChangeOnNetworkAddressChanged(object sender, EventArgs e)
        {
            reopen("NetAddressChanged");
        }

        private static bool isMulticast(IPAddress addr)
        {
            if (addr == null)
            {
                return false;
            }

            if (addr.IsIPv6Multicast)
            {
                return true;
            }

            var addr4 = addr.GetAddressBytes();
            return addr4.Length == 4 && addr4[0] >= 224 && addr4[0] <= 239;
        }

        /// <summary>
        /// Runs until _shutdown is set. The outer loop rebuilds the socket after any error and
        /// waits DelayBetweenListeningErrors before trying again. The inner loop receives packets,
        /// forwards eligible ones to the local groups and dispatches decoded notifications.
        /// </summary>
        private void listeningThread(HostAndPort host)
        {
            while (true)
            {
                try
                {
                    if (_shutdown.WaitOne(0))
                    {
                        break;
                    }

                    string extraServers = null;
                    var sw = new Stopwatch();

                    // clients holds the sockets used to forward packets to _sendSelf. They are
                    // disposed together with the receive socket whenever the inner loop exits.
                    using (var clients = new SenderUdpClients(this))
                    using (var client = new UdpClient())
                    {
                        // The 3-second receive timeout makes the inner loop check _shutdown at
                        // least every 3 seconds. closeInternal can therefore wait that long for
                        // each listener to stop.
                        client.Client.ReceiveTimeout = 3000;
                        client.Client.SendTimeout = 3000;
                        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        client.MulticastLoopback = true;

                        // Multicast binds to the base address (Any by default) on the group port
                        // and then joins the group. A unicast literal binds directly, and a
                        // hostname binds to its first IPv4 address.
                        if (host.IsMulticast)
                        {
                            client.Client.Bind(new IPEndPoint(host.BaseAddress, host.Port));
                            client.JoinMulticastGroup(host.Address, _ttl);
                        }
                        else if (host.Address != null)
                        {
                            client.Client.Bind(new IPEndPoint(host.Address, host.Port));
                        }
                        else
                        {
                            // First throws when the name has no IPv4 address. The outer catch
                            // traces that and retries after the error delay.
                            client.Client.Bind(new IPEndPoint(Dns.GetHostAddresses(host.Host).First(a => a.AddressFamily == AddressFamily.InterNetwork), host.Port));
                        }

                        _trace?.Trace(ECode.Started1, host);

                        while (true)
                        {
                            if (_shutdown.WaitOne(0))
                            {
                                break;
                            }

                            try
                            {
                                var remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
                                var decrypted = client.Receive(ref remoteEndpoint);
                                if (_trace?.IsEnabled(ECode.ReceivedData2) ?? false)
                                {
                                    _trace.Trace(ECode.ReceivedData2, decrypted.Length, remoteEndpoint);
                                }

                                // Returns null for malformed, unsigned or duplicate packets.
                                // canRetransmit is true only when the signature checked out and
                                // the id was new.
                                var notifications = decodeMessage(remoteEndpoint, decrypted, out var canRetransmit);

                                // Byte 4 is 1 only on packets a sender marked as forwardable.
                                // Packets from an address of this host are not forwarded, which
                                // keeps this client from echoing its own multicast traffic.
                                if (canRetransmit && decrypted[4] == 1 && !isLocalEndpoint(remoteEndpoint))
                                {
                                    if (!sw.IsRunning || sw.ElapsedMilliseconds > 30000)
                                    {
                                        clients.Close();
                                        foreach (var h in _sendSelf)
                                        {
                                            if (h.IsMulticast)
                                            {
                                                clients.Add(h, _ttl, true);
                                            }
                                        }

                                        extraServers = string.Join(";", clients.Select(x => x.Host.ToString()).ToArray());
                                    }

                                    var orig = decrypted[4];
                                    // Byte 4 lies outside the signed range, which starts at byte
                                    // 16, so changing it keeps the signature valid. Setting it to
                                    // 2 stops receivers from forwarding the packet again, because
                                    // they require 1.
                                    decrypted[4] = 2;
                                    if (clients.Send(decrypted, null))
                                    {
                                        _trace?.Trace(ECode.Retransmit4, decrypted.Length, orig, remoteEndpoint, extraServers);
                                    }
                                }


                                if (notifications != null && notifications.Count > 0)
                                {
                                    // Handlers run on the thread pool so that slow handlers do not
                                    // delay Receive. remoteEndpoint and notifications are locals
                                    // of this iteration, so each work item keeps its own values.
                                    ThreadPool.QueueUserWorkItem(state =>
                                    {
                                        try
                                        {
                                            foreach (var message in notifications)
                                            {
                                                // Handlers are collected under the lock and invoked
                                                // outside it, so a handler may register or
                                                // unregister without deadlocking.
                                                var listeners = new List<EventHandler<SyncNotificationEventArgs>>();
                                                lock (_listeners)
                                                {
                                                    if (_listeners.TryGetValue(message.EventName, out var ls))
                                                    {
                                                        listeners.Add(ls);
                                                    }

                                                    if (_listeners.TryGetValue("*", out ls))
                                                    {
                                                        listeners.Add(ls);
                                                    }
                                                }

                                                if (listeners.Count > 0)
                                                {
                                                    // One try covers all handlers of a message. If the
                                                    // exact-name handler throws, the "*" handlers for
                                                    // that message are skipped, and the exception is
                                                    // traced as FailedToProcess2.
                                                    try
                                                    {
                                                        _trace?.Trace(ECode.ProcessingNotification1, message);
                                                        foreach (var l in listeners)
                                                        {
                                                            l?.Invoke(this, new SyncNotificationEventArgs(remoteEndpoint, message));
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        _trace?.Trace(ECode.FailedToProcess2, message, e);
                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    });

                                    _trace?.Trace(ECode.ReceivedStats1, notifications.Count);
                                }
                            }
                            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                            {
                                // Timeout, do nothing special
                            }
                            catch (Exception ex)
                            {
                                // ThreadAbortException is not traced. Any other non-timeout error
                                // ends the inner loop, disposes the sockets and lets the outer
                                // loop rebind them.
                                if (!(ex is ThreadAbortException))
                                {
                                    _trace?.Trace(ECode.ListeningError1, ex);
                                }

                                break;
                            }
                        }
                    }
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    // Timeout, do nothing special
                }
                catch (Exception ex)
                {
                    if (!(ex is ThreadAbortException))
                    {
                        _trace?.Trace(ECode.ListeningError1, ex);
                    }
                }

                // Waiting on _shutdown rather than sleeping means a Close during the delay ends
                // the wait at once. The next pass then breaks out of the loop.
                _shutdown.WaitOne(DelayBetweenListeningErrors);
            }

            _trace?.Trace(ECode.Stopped1, host);
        }

        /// <summary>
        /// Expects bytes 0-3 to be "SYNC", byte 4 the forward flag, bytes 6-7 the big-endian
        /// signature length, bytes 8-15 the packet id, then the encrypted body, and the signature
        /// in the last bytes. It returns null on rejection, or an empty or partial list if the body
        /// fails to parse.
        /// </summary>
        private List<SyncNotification> decodeMessage(IPEndPoint ee, byte[] dataEncr, out bool canRetransmit)
        {
            canRetransmit = false;

            // Packets shorter than 32 bytes are ignored without tracing.
            if (dataEncr == null || dataEncr.Length < 32)
            {
                return null;
            }

            if (dataEncr[0] != 'S' || dataEncr[1] != 'Y' || dataEncr[2] != 'N' || dataEncr[3] != 'C')
            {
                _trace?.Trace(ECode.InvalidNotificationReceived2, ee, "Invalid header");
                return null;
            }

            // For example, bytes 6-7 of 0x01 0x00 give a signature length of 256. That length must
            // fit after the 8-byte header, or the packet is rejected.
            var len = dataEncr[6] * 256 + dataEncr[7];
            if (len > dataEncr.Length - 8)
            {
                _trace?.Trace(ECode.InvalidNotificationReceived2, ee, "Invalid length");
                return null;
            }

            // The eight id bytes are read big-endian into a ulong, the key used by the duplicate
            // suppressor.
            ulong uniq = 0;
            for (var i = 0; i < 8; i++)
            {
                uniq = (uniq << 8) | dataEncr[8 + i];
            }

            var hash = new byte[len];
            Buffer.BlockCopy(dataEncr, dataEncr.Length - hash.Length, hash, 0, hash.Length);

            // Verifies the bytes from offset 16 up to the signature, that is, the encrypted body
            // only. Header bytes such as the forward flag are not covered.
            if (!_keyring.Verify(dataEncr, 16, dataEncr.Length - hash.Length - 16, hash))
            {
                _trace?.Trace(ECode.InvalidNotificationReceived2, ee, "Invalid signature");
                return null;
            }

            // The duplicate check runs after verification, so unsigned packets cannot fill the
            // suppressor with ids.
            if (!_duplicate.TryAdd(uniq))
            {
                return null;
            }

            canRetransmit = true;

            var result = new List<SyncNotification>();
            try
            {
                // Decrypts the same range that was verified. The first plaintext byte is the
                // notification count written by getNewDataMessage.
                var ms = new MemoryStream(_keyring.Decrypt(dataEncr, 16, dataEncr.Length - len - 16).Unprotect().ToArray(), false);

                // Messages
                var cnt = ms.ReadByte();
                var br = new BinaryReader(ms);
                while (cnt-- > 0)
                {
                    var name = br.ReadString();
                    string data = null;
                    Guid? guid = null;

                    // Flag bit 1 means a data string follows, and bit 2 means 16 Guid bytes
                    // follow. The reading order must match the writing order in getNewDataMessage.
                    var flags = br.ReadByte();
                    if ((flags & 1) == 1)
                    {
                        data = br.ReadString();
                    }

                    if ((flags & 2) == 2)
                    {
                        guid = new Guid(br.ReadBytes(16));
                    }

                    result.Add(new SyncNotification(name, data, guid));
                }
            }
            catch (Exception ex)
            {
                _trace?.Trace(ECode.NotificationNotUnderstood1, ex);
            }

            return result;
        }

        /// <summary>
        /// Treats an address as local when the OS, routing a UDP socket toward it, picks that same
        /// address as its own source. Results go through _localCache, which was built with a
        /// 30-second span.
        /// </summary>
        private bool isLocalEndpoint(IPEndPoint ee)
        {
            if (ee.Address == null)
            {
                return false;
            }

            lock (_localCache)
            {
                return _localCache.GetCallback(ee.Address, addr =>
                {
                    // Can bind to address
                    try
                    {
                        using (var s = new Socket(addr.AddressFamily, SocketType.Dgram, ProtocolType.IP))
                        {
                            // Connecting a datagram socket sends nothing. It only makes the OS
                            // choose a route and local endpoint for the target. Any error counts
                            // as not local.
                            s.Connect(new IPEndPoint(ee.Address, ee.Port));
                            var localEndPoint = s.LocalEndPoint as IPEndPoint;
                            return localEndPoint != null && localEndPoint.Address.Equals(ee.Address);
                        }
                    }
                    catch
                    {
                        return false;
                    }
                });
            }
        }

        /// <summary>
        /// Builds one packet from as many queued notifications as fit. written returns the count,
        /// and null is returned when nothing was taken. Notifications go into the packet in queue
        /// order, and each is removed from the queue once it is in the packet or has been dropped.
        /// </summary>
        private byte[] getNewDataMessage(out int written)
        {
            // Byte 0 is reserved for the notification count and is filled in after the loop.
            var ms = new MemoryStream((MaxPacketLength * 2));
            ms.WriteByte(0);

            written = 0;

            using (var bw = new BinaryWriter(ms, Encoding.UTF8, true))
            {
                var cutLength = ms.Length;

                lock (_sendQueue)
                {
                    // The count must fit in the single count byte, so at most 255 notifications go
                    // into one packet.
                    while (_sendQueue.Count != 0 && written < 255)
                    {
                        var item = _sendQueue.Peek();
                        bw.Write(item.EventName);
                        bw.Write((byte) ((item.DataString != null ? 1 : 0) + (!item.Guid.HasValue ? 0 : 2)));
                        if (item.DataString != null)
                        {
                            bw.Write(item.DataString);
                        }

                        if (item.Guid.HasValue)
                        {
                            bw.Write(item.Guid.Value.ToByteArray());
                        }

                        // Flushing updates ms.Position, so the size check below sees the full
                        // encoded item.
                        bw.Flush();

                        // An item that pushes the body past MaxPacketLength is cut off again. If
                        // other items are already in the packet, it stays queued for the next
                        // packet. If it is alone, it is dequeued and dropped. For example, with
                        // the default 1200, a first item that ends at 1300 leaves written at 0 and
                        // is discarded.
                        if (ms.Position > MaxPacketLength)
                        {
                            ms.Position = cutLength;
                            ms.SetLength(cutLength);
                            if (written > 0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            written++;
                            cutLength = ms.Position;
                        }

                        // Packet less than max, or 1 item over max -> remove from queue
                        _sendQueue.Dequeue();
                    }
                }
            }

            ms.Position = 0;
            // Overwrites the reserved byte with the final count.
            ms.WriteByte((byte) written);
            if (written > 0)
            {
                // GetBuffer is used with ms.Length, so only the written bytes are encrypted, not
                // the spare buffer capacity.
                var encr = _keyring.Encrypt(ms.GetBuffer(), 0, (int) ms.Length);
                // The signature covers only the encrypted body, matching the range that
                // decodeMessage verifies.
                var hash = _keyring.Sign(encr);

                ms.SetLength(0);
                // Header SYNC
                ms.Write(new byte[] {(byte) 'S', (byte) 'Y', (byte) 'N', (byte) 'C', 0, 0, (byte) (hash.Length >> 8), (byte) hash.Length}, 0, 8);
                // The first 8 bytes of a new Guid serve as the packet id that receivers use to
                // drop duplicates.
                var uniq = Guid.NewGuid().ToByteArray();
                ms.Write(uniq, 0, 8);
                ms.Write(encr, 0, encr.Length);
                ms.Write(hash, 0, hash.Length);

                return ms.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Waits for new data or shutdown, sends one packet per pass, and then pauses
        /// DelayBetweenSends so further notifications can gather into the next packet. Sockets are
        /// rebuilt at most every 30 seconds, so they pick up interface changes.
        /// </summary>
        private void sendingThread()
        {
            // Index 1 is _shutdown, so WaitAny returning 1 means stop. If both handles are set,
            // WaitAny returns 0 and this pass still sends.
            var evts = new[] {_newData, _shutdown};

            var sw = new Stopwatch();

            using (var clients = new SenderUdpClients(this))
            {
                // Create source endpoints
                do
                {
                    if (WaitHandle.WaitAny(evts) == 1)
                    {
                        break;
                    }

                    var msg = getNewDataMessage(out var written);
                    if (msg != null && written != 0)
                    {
                        // On the first packet and then every 30 seconds, the sockets are
                        // recreated. Self targets are added before remote ones, so in Send the
                        // self sockets go out before the forward flag is set on the shared buffer.
                        if (!sw.IsRunning || sw.ElapsedMilliseconds > 30000)
                        {
                            clients.Close();
                            foreach (var set in new[] {new {hosts = _sendSelf, isSelf = true}, new {hosts = _sendHosts, isSelf = false}})
                            {
                                foreach (var host in set.hosts)
                                {
                                    clients.Add(host, _ttl, set.isSelf);
                                }
                            }

                            sw.Restart();
                        }

                        // Remote destinations receive byte 4 set to 1, which allows forwarding.
                        // Self sockets leave the byte unchanged.
                        if (clients.Send(msg, (s, m) =>
                        {
                            if (!s.SelfSend)
                            {
                                m[4] = 1; // Can be retransmitted is its not a self connection
                            }
                        }))
                        {
                            _trace?.Trace(ECode.SentSuccessfully3,
                                () =>
                                {
                                    return new object[] {written, _sendHosts.Select(x => x.ToString()).Join(";"), PendingMessagesCount};
                                });
                        }

                    }

                    // Queue is empty -> signal it
                    lock (_sendQueue)
                    {
                        // _newData is reset only when the queue is empty. If items remain, because
                        // of the 255 or size limit, the next pass sends them right after the
                        // delay.
                        if (_sendQueue.Count == 0)
                        {
                            _newData.Reset();
                            _queueEmpty.Set();
                        }
                    }
                } while (!_shutdown.WaitOne(DelayBetweenSends));
            }
        }

        /// <summary>
        /// Signals shutdown and joins the threads, listeners first, then the sending thread. Only
        /// then is the event disposed, because every thread waits on it. It does nothing when no
        /// open cycle is active.
        /// </summary>
        private void closeInternal()
        {
            if (_shutdown != null)
            {
                _shutdown.Set();

                if (_listeningThreads.Any())
                {
                    // Each Join can take up to the 3-second receive timeout, or up to a send
                    // timeout on a socket that is forwarding.
                    foreach (var thread in _listeningThreads)
                    {
                        thread.Join();
                    }

                    _listeningThreads.Clear();
                }

                if (_sendingThread != null)
                {
                    _sendingThread.Join();
                    _sendingThread = null;
                }

                _shutdown.Close();
                _shutdown?.Dispose();
                _shutdown = null;

                // Unsubscribing here means a network change cannot call reopen on a closed client.
                NetworkChange.NetworkAddressChanged -= onNetworkChangeOnNetworkAddressChanged;
                NetworkChange.NetworkAvailabilityChanged -= onNetworkAvailabilityChanged;
            }
        }

        /// <summary>
        /// Multicast listen addresses that also receive this client's own packets and serve as
        /// forwarding targets. The list is rebuilt by each reopen.
        /// </summary>
        private readonly List<HostAndPort> _sendSelf = new List<HostAndPort>();
        /// <summary>
        /// Destinations parsed from the remote address string, rebuilt by each reopen.
        /// </summary>
        private readonly List<HostAndPort> _sendHosts = new List<HostAndPort>();
        private readonly TimedCache<IPAddress, bool> _localCache = new TimedCache<IPAddress, bool>(TimeSpan.FromSeconds(30));

        /// <summary>
        /// One parsed address entry: a host as given or as expanded, a port, the local base address
        /// to bind (Any when unset), and whether the entry takes part in self-sending.
        /// </summary>
        private class HostAndPort
        {
            public readonly bool IsSelfSend;
            public readonly IPAddress BaseAddress;
            public readonly string Host;
            public readonly int Port;
            public readonly IPAddress Address;

            public HostAndPort(string host, int port, IPAddress baseAddress, bool IsSelfSend)
            {
                this.IsSelfSend = IsSelfSend;
                BaseAddress = baseAddress;
                Host = host;
                Port = port;
                // Address stays null when Host is a DNS name rather than an IP literal.
                IPAddress.TryParse(Host, out Address);
            }

            /// <summary>
            /// Only literal IP hosts can count as multicast, because names are not resolved here.
            /// </summary>
            public bool IsMulticast => Address != null && isMulticast(Address);

            public override string ToString()
            {
                return $"{Host}:{Port}@{BaseAddress}";
            }
        }

        private IEnumerable<HostAndPort> parseAddresses(string addresses, NetworkInterface[] nit)
        {
            foreach (var option in generateOptions(addresses))
            {
                foreach (var s in option.Split(',', ';'))
                {
                    if (string.IsNullOrWhiteSpace(s))
                    {
                        continue;
                    }

                    var baseAddress = IPAddress.Any;
                    var h = s.Trim();
                    var isSelfSend = true;
                    if (h.StartsWith("!"))
                    {
                        h = h.Substring(1);
                        isSelfSend = false;
                    }

                    if (h.Contains('@'))
                    {
                        var ss = h.Split('@');
                        h = ss[0];

                        // A base that is not an IP literal is parsed as CIDR. One entry is yielded
                        // for each local unicast address in that range, so a range matching no
                        // local address yields nothing.
                        if (!IPAddress.TryParse(ss[1], out baseAddress))
                        {
                            // Try CIDR
                            var cidr = CidrIPRange.Parse(ss[1]);

                            foreach (var n in nit)
                            {
                                foreach (var u in n.GetIPProperties().UnicastAddresses)
                                {
                                    if (cidr.IsInRange(u.Address))
                                    {
                                        foreach (var r in tryParseEndpoint(u.Address, h, isSelfSend, nit))
                                        {
                                            yield return r;
                                        }
                                    }
                                }
                            }

                            continue;
                        }
                    }

                    foreach (var r in tryParseEndpoint(baseAddress, h, isSelfSend, nit))
                    {
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// Appends _defaultPort when there is no ':'. It then yields one entry for an IP literal,
        /// one per local unicast address in a CIDR, or one for a valid hostname. A port that is not
        /// numeric makes int.Parse throw.
        /// </summary>
        private IEnumerable<HostAndPort> tryParseEndpoint(IPAddress baseAddress, string h, bool selfSend, NetworkInterface[] nit)
        {
            // Do we have port ?
            if (!h.Contains(':'))
            {
                h += ":" + _defaultPort;
            }

            var hp = h.Split(':');
            var port = int.Parse(hp[1]);

            if (IPAddress.TryParse(hp[0], out var addr))
            {
                yield return new HostAndPort(addr.ToString(), port, baseAddress, selfSend);
            }
            else
            {
                if (CidrIPRange.TryParse(hp[0], out var cidr))
                {
                    foreach (var n in nit)
                    {
                        foreach (var u in n.GetIPProperties().UnicastAddresses)
                        {
                            if (cidr.IsInRange(u.Address))
                            {
                                yield return new HostAndPort(u.Address.ToString(), port, baseAddress, selfSend);
                            }
                        }
                    }
                }
                else
                {
                    // Anything that is neither IP, CIDR nor a valid hostname throws
                    // FormatException, which ends the enumeration in reopen.
                    if (Uri.CheckHostName(hp[0]) == UriHostNameType.Unknown)
                    {
                        throw new FormatException("Invalid hostname: " + hp[0]);
                    }

                    yield return new HostAndPort(hp[0], port, baseAddress, selfSend);
                }
            }
        }

        private IEnumerable<string> generateOptions(string servers)
        {
            servers = (servers ?? string.Empty).Trim();

            var start = servers.IndexOf('[');
            if (start == -1)
            {
                yield return servers;
                yield break;
            }

            var end = servers.IndexOf(']', start);
            if (end == -1)
            {
                throw new ArgumentOutOfRangeException(nameof(servers), @"Invalid syntax: " + servers);
            }

            // Only the first ']' after '[' closes the group, so nested brackets are not supported.
            var prefix = servers.Substring(0, start);
            var range = servers.Substring(start + 1, end - start - 1);

            if (string.IsNullOrEmpty(range))
            {
                throw new ArgumentOutOfRangeException(nameof(servers), @"Invalid syntax: " + range);
            }

            var suffix = servers.Substring(end + 1);
            foreach (var item in range.Split(',', ';'))
            {
                var ss = item.Split('-');
                switch (ss.Length)
                {
                    case 1:
                        foreach (var i in generateOptions(suffix))
                        {
                            yield return prefix + item + i;
                        }

                        break;
                    case 2:
                        // A range needs two non-negative integers with from <= to. "5-3" or "a-b"
                        // throws instead of yielding nothing.
                        if (int.TryParse(ss[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var from) &&
                            int.TryParse(ss[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var to) &&
                            from >= 0 && to >= 0 && from <= to)
                        {
                            for (var i = from; i <= to; i++)
                            {
                                foreach (var j in generateOptions(suffix))
                                {
                                    yield return prefix + i.ToString(CultureInfo.InvariantCulture) + j;
                                }
                            }

                            break;
                        }

                        throw new ArgumentOutOfRangeException(nameof(servers), @"Invalid range: " + item);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(servers), @"Invalid range: " + item);
                }
            }
        }

        // Duplicate suppressor
        private class DuplicateSuppressor<T>
        {
            /// <summary>
            /// A ring of the last ids added. _hs counts how often each id occurs in the ring, and
            /// _pos is the next slot to overwrite.
            /// </summary>
            private readonly T[] _data;
            private readonly Dictionary<T, int> _hs;
            private int _pos;

            public DuplicateSuppressor(int count, IEqualityComparer<T> comparer = null)
            {
                _data = new T[count];
                _hs = new Dictionary<T, int>(count, comparer ?? EqualityComparer<T>.Default);
            }

            public bool Contains(T g)
            {
                lock (_data)
                {
                    return _hs.TryGetValue(g, out _);
                }
            }

            public void Add(T g)
            {
                tryAdd(g, true);
            }

            /// <summary>
            /// With always false, an id already in the window is refused. Otherwise the oldest slot
            /// is evicted and the id takes its place. An id is accepted again only after 1024
            /// further additions have overwritten its slot. A zero-length ring refuses everything.
            /// </summary>
            private bool tryAdd(T g, bool always)
            {
                lock (_data)
                {
                    if (_data.Length == 0)
                    {
                        return false;
                    }

                    if (_hs.TryGetValue(g, out var cnt) && !always)
                    {
                        return false;
                    }

                    // The slot about to be overwritten gives up one occurrence of its old id, or
                    // is removed from _hs when that was its last occurrence.
                    if (_hs.TryGetValue(_data[_pos], out var oldCount))
                    {
                        if (oldCount > 1)
                        {
                            _hs[_data[_pos]] = oldCount - 1;
                        }
                        else
                        {
                            _hs.Remove(_data[_pos]);
                        }
                    }

                    _data[_pos] = g;
                    // cnt was read before the eviction and is 0 when the id was absent.
                    _hs[g] = cnt + 1;
                    // The position wraps around, for example from 1023 back to 0 when the capacity
                    // is 1024.
                    _pos = (_pos + 1) % _data.Length;

                    return true;
                }
            }

            /// <summary>
            /// Used by decodeMessage. A false result means the packet id was seen recently and the
            /// packet is dropped.
            /// </summary>
            public bool TryAdd(T g)
            {
                return tryAdd(g, false);
            }
        }

        #endregion
    }
}
