using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// Keeps at most PoolSize connections in use at once; idle connections wait in _queue, most
    /// recently returned first.
    /// </summary>
    public class SyslogConnectionPool : IDisposable
    {
        readonly SyslogConfiguration _config;
        readonly LinkedList<SyslogConnection> _queue = new LinkedList<SyslogConnection>();
        readonly SemaphoreSlim _poolSemaphore;
        private bool _disposed;

        public static string PermittedSchemes
        {
            get { return "udp;tcp;net.udp;net.tcp;tls;tcps;net.tcps;stcp;https"; }
        }

        public SyslogConnectionPool(SyslogConfiguration config)
        {
            _config = config;
            _poolSemaphore = new SemaphoreSlim(config.PoolSize);

            // Wrapping both the list and the scheme in semicolons makes the test match whole
            // entries only, so "tcp" does not match inside "net.tcp" and an empty scheme matches
            // nothing.
            var permittedSchemes = ";" + PermittedSchemes + ";";
            if (permittedSchemes.Contains(";" + config.Server.Scheme + ";"))
                return;

            throw new ArgumentException(string.Format(
                "Unexpected URL: {0}. The following schemes are acceptable: {1}",
                config.Server, PermittedSchemes)
            );
        }

        public SyslogConfiguration Config { get { return _config; } }

        /// <summary>
        /// Find any certificates in the machine key stores that match the provided references.
        /// References can be thumbprints or sections of the subject name
        /// (the pattern '*' is expanded to mean any string of any length; '?' means any single character).
        /// Multiple references can be provided, separated by semi-colon
        /// (it is sufficient for the certificate to match any single reference;
        /// it does not need to match all references).
        /// </summary>
        public static X509Certificate2Collection FindCertificates(string certReferences)
        {
            var result = new X509Certificate2Collection();
            // A null or empty reference list yields an empty collection without opening either
            // store.
            if (string.IsNullOrEmpty(certReferences)) return result;

            var myLocalMachine = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            var myCurrentUser = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            // Blank entries are dropped, so "a;;b; " gives two references; if every entry is
            // blank, nothing can match.
            var references = certReferences.Split(';')
                .Select(x => x.Trim()).Where(x => x.Length > 0).ToList();

            try
            {
                myLocalMachine.Open(OpenFlags.ReadOnly);
                myCurrentUser.Open(OpenFlags.ReadOnly);
                foreach (var certs in new[] {myLocalMachine.Certificates, myCurrentUser.Certificates})
                {
                    foreach (var cer in certs)
                    {
                        // Only certificates with a private key are returned, since a client
                        // certificate is useless without one.
                        if (!cer.HasPrivateKey) continue;
                        if (references.Any(r => matchReference(r, cer))) result.Add(cer);
                    }
                }
            }
            finally
            {
                myLocalMachine.Close();
                myCurrentUser.Close();
            }

            return result;
        }

        private static bool matchReference(string reference, X509Certificate2 cer)
        {
            // An exact thumbprint match is accepted before the validity and usage checks, so a
            // certificate named by thumbprint is returned even if expired or lacking the client
            // EKU.
            if (reference.Equals(cer.Thumbprint, StringComparison.OrdinalIgnoreCase)) return true;

            // A certificate should only be returned if it is valid at the current time:
            var now = DateTime.UtcNow;
            if (cer.NotBefore > now || cer.NotAfter < now) return false;

            // We should not use certificates if this use is not permitted:
            // https://social.msdn.microsoft.com/Forums/sqlserver/en-US/29457d79-c1de-4e4d-8e8b-a5dda15625bf/x509certificate2-example-being-too-strict-about-public-key-extensions?forum=netfxbcl
            // https://security.stackexchange.com/questions/138650/can-an-ssl-certification-be-used-for-both-server-authentication-and-access-to-d
            // https://oidref.com/1.3.6.1.5.5.7.3.2
            // https://www.alvestrand.no/objectid/1.3.6.1.5.5.7.3.1.html
            if (!hasUsage(cer)) return false;

            var regex = new StringBuilder(reference.Length);
            regex.Append('^');
            wildcard2regex(reference, regex);
            regex.Append('$');

            // The reference may match either the simple name or the full formatted subject; a null
            // from either is skipped.
            foreach (var name in new[] {cer.GetNameInfo(X509NameType.SimpleName, false), cer.SubjectName?.Format(false)})
            {
                if (name != null && Regex.IsMatch(name, regex.ToString(),
                    RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }

        private static void wildcard2regex(string wildcard, StringBuilder s)
        {
            while (wildcard.Contains("**")) wildcard = wildcard.Replace("**", "*");

            foreach (var x in wildcard)
            {
                switch (x)
                {
                    case '*': s.Append(".*?"); break;
                    case '?': s.Append('.'); break;
                    // Regex metacharacters are escaped so they match literally; '*' and '?' are
                    // the only wildcards. Example: "web*.example" becomes "^web.*?\.example$".
                    case '$': case '(': case ')': case '+': case '.': case '<': case '>':
                    case '[': case '\\': case ']': case '^': case '{': case '|': case '}':
                        s.Append('\\').Append(x);
                        break;
                    default: s.Append(x); break;
                }
            }
        }

        private static bool hasUsage(X509Certificate2 cert)
        {
            // If no Enhanced Key Usage (EKU) extensions were used when this cert was created,
            // RFC 3280 means that it has the permissions of an X509v3 certificate.
            // In that case, it has permissions to do anything.
            if (cert.Version < 3) return true;

            // The following cast is valid in .NET 4.0 and later builds:
            var ekus = cert.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();

            // RFC 3280 states that it is mandatory for EKU extensions to be marked critical
            // at the design and implementation don't enforce this requirement.
            if (ekus == null) return true;

            foreach (var eku in ekus.EnhancedKeyUsages)
                // 1.3.6.1.5.5.7.3.1 is server: (IIS)
                if (eku.Value == "1.3.6.1.5.5.7.3.2") return true;

            return false;
        }

        public void Dispose()
        {
            // Set before the queue is emptied so a later RunWithConnection call fails fast rather
            // than waiting on a disposed semaphore.
            _disposed = true;
            lock (_queue)
            {
                foreach (var item in _queue)
                    item.Dispose();
                _queue.Clear();
            }
            if (null != _poolSemaphore)
                _poolSemaphore.Dispose();
        }

        public void RunWithConnection(Action<SyslogConnection> callback, CancellationToken cancel)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName, "Connection pool has been closed");

            var taken = false;
            SyslogConnection connection = null;
            var completedSuccessfully = false;
            try
            {
                // Waits without a timeout until a slot is free or the token is cancelled; taken
                // records whether Release is owed in finally.
                taken = _poolSemaphore.Wait(Timeout.Infinite, cancel);
                cancel.ThrowIfCancellationRequested();

                bool tryingPooledConnection = false;
                lock (_queue)
                {
                    // Pops pooled connections until one is young enough, disposing stale ones; an
                    // empty queue ends the loop with a new connection.
                    for (;;)
                    {
                        cancel.ThrowIfCancellationRequested();
                        if (_queue.First != null)
                        {
                            connection = _queue.First.Value;
                            _queue.RemoveFirst();
                            tryingPooledConnection = true;
                        }
                        else
                        {
                            connection = new SyslogConnection(_config);
                            break;
                        }
                        if (connection.Age <= _config.MaxPoolEntryAge)
                            break;
                        // this is a stale connection from the pool - destroy it and try again:
                        try
                        {
                            connection.Dispose();
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }

                // A pooled connection that fails with a retryable socket error gets exactly one
                // retry on a fresh connection; a fresh connection is never retried.
                for (;;)
                {
                    connection.Connect();
                    try
                    {
                        callback(connection);
                        connection.Flush();
                        break;
                    }
                    catch (Exception ioException) when (worthRetrying(ioException))
                    {
                        if (tryingPooledConnection)
                        {
                            // we have been testing a pooled connection - not a fresh one.
                            // Start over with a fresh connection.
                            try
                            {
                                connection.Dispose();
                            }
                            catch
                            {
                                // nevermind
                            }
                            connection = new SyslogConnection(_config);
                            tryingPooledConnection = false;
                        }
                        else
                        {
                            // The error is rethrown, so a fresh connection that failed is
                            // disposed rather than returned to the pool.
                            throw; // a fresh connection failed as well - stop retrying
                        }
                    }
                }
                connection.Flush();
                completedSuccessfully = true;
            }
            finally
            {
                if (null != connection)
                {
                    // Any exception, including cancellation or a non-retryable error from the
                    // callback, disposes the connection instead of pooling it.
                    if (!completedSuccessfully)
                    {
                        connection.Dispose();
                    }
                    else
                    {
                        lock (_queue)
                        {
                            // Returned to the front so the next caller reuses the most recently
                            // used connection, letting older ones age out at the back.
                            _queue.AddFirst(connection);
                        }
                    }
                }
                // Released only if Wait succeeded, so a cancelled wait does not raise the
                // semaphore count above PoolSize.
                if (taken)
                    _poolSemaphore.Release();
            }
        }

        static bool worthRetrying(Exception ioException)
        {
            SocketException socketException = ioException as SocketException;
            // The socket error is also looked for one level down, as stream wrappers can surface
            // it as an inner exception.
            if (null == socketException) socketException = ioException.InnerException as SocketException;
            if (null == socketException) return false;

            // Only these codes mean the peer closed or dropped the connection, which is what a
            // long-idle pooled connection typically hits.
            if (socketException.SocketErrorCode == SocketError.NotConnected
                || socketException.SocketErrorCode == SocketError.ConnectionAborted
                || socketException.SocketErrorCode == SocketError.ConnectionReset
                || socketException.SocketErrorCode == SocketError.Disconnecting
                )
            {
                return true;
            }

            return false;
        }
    }
}
