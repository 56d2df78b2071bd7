/*
 * Runs in a fixed order: Connect must succeed before any Send, because it creates the stream that
 * Send and GetStream share. Connect first reads the greeting, then sends EHLO, and can send AUTH
 * only after the EHLO flags are known. Each Send blocks until the whole reply has been read, and
 * the command turns a failing reply into an SmtpCommandException. Dispose attempts QUIT only on a
 * stream that exists, then releases the stream and the socket whatever happens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Obrabex.Sdx.Mail.Smtp
{
    /// <summary>
    /// One connection to the server of a SmtpClientBase: greeting, EHLO, AUTH PLAIN when
    /// credentials are set, commands and their replies, QUIT on dispose.
    /// </summary>
    class SmtpSession : IDisposable
    {
        private readonly SmtpClientBase _client;
        private TcpClient _tcp;
        private Stream _stream;

        public SmtpSession(SmtpClientBase client)
        {
            _client = client;
        }

        public void Connect()
        {
            try
            {
                _tcp = new TcpClient();
                // One millisecond value serves both as the connect wait and as the socket's send
                // and receive timeout.
                int timeout = (int)_client.Timeout.TotalMilliseconds;
                // Wait returning false means the connect did not finish in time; a socket failure
                // during the connect instead surfaces as an AggregateException, which is caught
                // below.
                if (!_tcp.ConnectAsync(_client.Server, _client.Port).Wait(timeout))
                    throw new SmtpException("Timeout connecting to " + _client);
                _tcp.ReceiveTimeout = _tcp.SendTimeout = timeout;
                _stream = _tcp.GetStream();
                if (_client.EnableSsl)
                {
                    // The server certificate is accepted when IgnoreSslErrors is set or when
                    // validation reported no policy errors.
                    var ssl = new SslStream(_stream, false, (s, c, ch, errors) => _client.IgnoreSslErrors || errors == SslPolicyErrors.None);
                    ssl.AuthenticateAsClient(_client.Server, null, _client.SslProtocols, _client.CheckRevocation);
                    // From here on, every read and write in this session goes through the TLS
                    // stream.
                    _stream = ssl;
                }
            }
            catch (AggregateException e) when (e.InnerException is SocketException)
            {
                // Only socket errors from the connect are converted here; the timeout
                // SmtpException and any TLS error pass through unchanged.
                throw new SmtpException("Failed to connect to remote host: " + e.InnerException.Message, e.InnerException);
            }

            // The greeting has no command line, so a command that only has the default success
            // check reads and checks it.
            new GreetingCommand().ProcessResponses(readResponses());
            // The local host name is used when HostFQDN is null.
            var ehlo = new EhloCommand(_client.HostFQDN ?? Dns.GetHostName());
            Send(ehlo);

            // Credentials are looked up for the PLAIN scheme; when there are none, no AUTH is sent
            // at all.
            var credential = _client.Credentials?.GetCredential(_client.Server, _client.Port, "PLAIN");
            if (credential != null)
            {
                // The flags come from the EHLO reply, so this check depends on Send(ehlo) having
                // already run.
                if ((ehlo.Authentication & SupportedAuthentication.Plain) == 0)
                    throw new SmtpException("The server does not offer AUTH PLAIN");
                Send(new AuthCommand(credential.UserName, credential.Password));
            }
        }

        public Stream GetStream()
        {
            return _stream;
        }

        public void Send(CommandBase command)
        {
            string line = command.ToString();
            StreamHelper.WriteAsciiLine(_stream, line);
            _stream.Flush();
            // The AUTH line is logged in masked form, so the encoded credentials are not passed to
            // OnProgress.
            _client.OnProgress(true, command is AuthCommand ? "AUTH PLAIN ***" : line);
            // The reply is read right after each command, so only one command is ever waiting for
            // an answer.
            command.ProcessResponses(readResponses());
        }

        /// <summary>
        /// Reads one reply: lines "250-..." continue it, "250 ..." ends it.
        /// </summary>
        private SmtpResponse[] readResponses()
        {
            var responses = new List<SmtpResponse>();
            string line;
            do
            {
                line = readLine();
                if (line == null)
                    throw new SmtpException("The server closed the connection");
                _client.OnProgress(false, line);
                responses.Add(SmtpResponse.Parse(line));
            }
            while (line.Length > 3 && line[3] == '-');
            return responses.ToArray();
        }

        private string readLine()
        {
            var bytes = new List<byte>();
            int b;
            // Reading one byte at a time up to LF means nothing beyond the current line is taken
            // from the stream.
            while ((b = _stream.ReadByte()) != -1 && b != '\n')
                bytes.Add((byte)b);
            // Returns null only when the stream ended before any byte arrived; a last line without
            // an LF is still returned.
            if (b == -1 && bytes.Count == 0)
                return null;
            // TrimEnd removes the CR that comes before the LF.
            return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        public void Dispose()
        {
            try
            {
                // Any failure while sending QUIT is swallowed, so the stream and socket below are
                // always released.
                if (_stream != null)
                    Send(new QuitCommand());
            }
            catch (Exception)
            {
                // the session ends anyway
            }
            _stream?.Dispose();
            _tcp?.Close();
        }

        private class GreetingCommand : CommandBase
        {
        }
    }
}
