/*
 * Sends syslog records over UDP, plain TCP or TLS. SyslogConnection copies its settings from a
 * SyslogConfiguration when it is constructed, opens a socket on Connect chosen by the URI scheme,
 * and sends each record from Write. Write builds header, space and message into a reused buffer,
 * truncates it to the maximum length and sends it. If Write is called before Connect, it builds
 * the buffer but sends nothing. Flush flushes the stream and restarts the age timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// The wire record is the header, a space, and the message, as ToString also shows.
    /// </summary>
    public struct SyslogEvent
    {
        public string Header;
        public string Msg;
        public override string ToString()
        {
            return Header + " " + Msg;
        }
    }

    public class SyslogConfiguration
    {
        /// <summary>
        /// Defaults to UDP on localhost port 514, RFC5424 format, a 10 s timeout, TTL 2 and TLS
        /// 1.2.
        /// </summary>
        public Uri Server = new Uri("udp://127.0.0.1:514");
        public SyslogFormat Format = SyslogFormat.RFC5424;
        public TimeSpan Timeout = TimeSpan.FromSeconds(10);
        public bool CheckRevocation = true;
        public int Ttl = 2;
        public bool IgnoreSslErrors;
        public SslProtocols TlsProtocols = SslProtocols.Tls12;
        /// <summary>
        /// When null, the limit is 1024 bytes for schemes containing "udp" and 8192 bytes
        /// otherwise.
        /// </summary>
        public int? MaxLength;
        public bool OctetFraming;
        public int PoolSize = 4;
        public TimeSpan MaxPoolEntryAge = TimeSpan.FromMinutes(2);
        public string TlsHost;
        public X509Certificate2Collection ClientCertificates;
    }

    public class SyslogConnection : IDisposable
    {
        readonly X509Certificate2Collection _clientCertificates;
        /// <summary>
        /// Cleared at the start of each Write and reused for every record.
        /// </summary>
        readonly MemoryStream _buf = new MemoryStream();
        UdpClient _udp;
        TcpClient _tcp;
        readonly bool _checkRevocation;
        Stream _stream;
        readonly Uri _server;
        readonly int _ttl;
        readonly int _timeout;
        readonly bool _ignoreSslErrors;
        readonly bool _rfc5424;
        readonly SslProtocols _protocols;
        readonly int _maxLength;
        readonly bool _octetFraming;
        readonly string _tlsHost;

        readonly Stopwatch _sinceLastWrite = new Stopwatch();
        /// <summary>
        /// Zero until Connect starts the stopwatch; after that it is restarted only by Connect and
        /// Flush.
        /// </summary>
        public TimeSpan Age => !_sinceLastWrite.IsRunning ? TimeSpan.Zero : _sinceLastWrite.Elapsed;
        private readonly Encoding _utf8Bom = new UTF8Encoding(true);
        public SyslogConnection(SyslogConfiguration config)
        {
            _clientCertificates = config.ClientCertificates;
            _rfc5424 = config.Format == SyslogFormat.RFC5424;
            _checkRevocation = config.CheckRevocation;
            _server = config.Server;
            _timeout = (int)config.Timeout.TotalMilliseconds;
            _ignoreSslErrors = config.IgnoreSslErrors;
            _ttl = config.Ttl;
            _protocols = config.TlsProtocols;
            _maxLength = config.MaxLength ?? (config.Server.Scheme.IndexOf("udp", StringComparison.OrdinalIgnoreCase) >= 0 ? 1024 : 8192);
            // Octet framing applies only together with the RFC5424 format.
            _octetFraming = _rfc5424 && config.OctetFraming;
            // The TLS name defaults to the server host.
            _tlsHost = config.TlsHost ?? _server.Host;
        }

        /// <summary>
        /// Closes and nulls every handle and ignores errors, so a later Connect can open a new
        /// socket.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_udp != null)
                    _udp.Close();
                _udp = null;
                if (_stream != null)
                    _stream.Close();
                _stream = null;
                if (_tcp != null)
                    _tcp.Close();
                _tcp = null;
            }
            catch { }
        }

        public void Write(SyslogEvent evt)
        {
            Write(evt.Header, evt.Msg);
        }

        /// <summary>
        /// A record with an empty header is dropped. Unless the connection is RFC5424 over TLS or
        /// uses octet framing, newlines become spaces in the header and '\r' in the message,
        /// because plain TCP ends each record with '\n'.
        /// </summary>
        public void Write(string header, string message)
        {

            if (string.IsNullOrEmpty(header))
                return;

            if (message == null)
                message = "";

            if (!(_rfc5424 && (_stream is SslStream || _octetFraming)))
            {
                if (header.IndexOf('\n') != -1)
                    header = header.Replace('\n', ' ');
                if (message.IndexOf('\n') != -1)
                    message = message.Replace('\n', '\r');
            }

            var headerBuf = Encoding.UTF8.GetBytes(header);
            _buf.SetLength(0);
            _buf.Write(headerBuf, 0, headerBuf.Length);
            _buf.WriteByte((byte)' ');
            byte[] messageBuf;
            if (!_rfc5424 || System.Linq.Enumerable.All(message, x => x < 127))
                messageBuf = Encoding.UTF8.GetBytes(message);
            else
                messageBuf = _utf8Bom.GetBytes(message);
            _buf.Write(messageBuf, 0, messageBuf.Length);

            // The record is truncated by bytes to _maxLength before the TCP terminator or length
            // prefix is added.
            if (_buf.Length > _maxLength)
                _buf.SetLength(_maxLength);

            if (_udp != null)
            {
                // GetBuffer together with Length sends only the used part of the buffer without
                // copying it.
                _udp.Send(_buf.GetBuffer(), (int)_buf.Length);
            }
            else if (_tcp != null)
            {
                if (_octetFraming)
                {
                    // The frame is the decimal byte count and a space, followed by the record; a
                    // 57-byte record is sent as "57 " and then the record.
                    var sz = Encoding.UTF8.GetBytes(_buf.Length.ToString() + " ");
                    _stream.Write(sz, 0, sz.Length);
                    _stream.Write(_buf.GetBuffer(), 0, (int)_buf.Length);
                }
                else
                {
                    // The newline is added after truncation, so it is always sent.
                    _buf.WriteByte((byte)'\n');
                    _stream.Write(_buf.GetBuffer(), 0, (int)_buf.Length);
                }
            }
        }

        /// <summary>
        /// Does nothing if a socket is already open. The schemes udp and net.udp use default port
        /// 514, tcp and net.tcp use 1468, and any other scheme is TLS on 6514. The certificate
        /// check accepts the server when IgnoreSslErrors is set or when there are no policy errors.
        /// </summary>
        public void Connect()
        {
            if (_udp != null || _tcp != null)
                return;
            _sinceLastWrite.Restart();
            if (_server.Scheme == "udp" || _server.Scheme == "net.udp")
            {
                // TTL comes from the configuration, and datagrams are sent with DontFragment set.
                _udp = new UdpClient { Ttl = (short)_ttl, DontFragment = true };
                _udp.Connect(_server.Host, _server.IsDefaultPort ? 514 : _server.Port);
            }
            else
            {
                if (_server.Scheme == "tcp" || _server.Scheme == "net.tcp")
                {
                    _tcp = new TcpClient { SendTimeout = _timeout, ReceiveTimeout = _timeout };
                    _tcp.Connect(_server.Host, _server.IsDefaultPort ? 1468 : _server.Port);
                    _stream = _tcp.GetStream();
                }
                else
                {
                    _tcp = new TcpClient { SendTimeout = _timeout, ReceiveTimeout = _timeout };
                    _tcp.Connect(_server.Host, _server.IsDefaultPort ? 6514 : _server.Port);
                    _stream = new SslStream(_tcp.GetStream(), false, (a, b, c, sslpe) => _ignoreSslErrors || sslpe == SslPolicyErrors.None);
                    ((SslStream)_stream).AuthenticateAsClient(_tlsHost, _clientCertificates, _protocols, _checkRevocation);
                }
            }
        }

        public void Flush()
        {
            // For UDP there is no stream, so only the age timer is restarted.
            if (_stream != null)
                _stream.Flush();
            _sinceLastWrite.Restart();
        }
    }
}
