using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Authentication;

using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Sdx.Mail.Smtp
{
    /// <summary>
    /// http://tools.ietf.org/html/rfc821
    /// http://tools.ietf.org/html/rfc976
    /// http://tools.ietf.org/html/rfc1870
    /// http://tools.ietf.org/html/rfc1425
    /// http://tools.ietf.org/html/rfc1426
    /// http://tools.ietf.org/html/rfc1427
    /// http://tools.ietf.org/html/rfc1428
    /// http://tools.ietf.org/html/rfc1985
    /// http://tools.ietf.org/html/rfc2852
    /// </summary>
    public class SmtpClientBase
    {

        public const int DefaultPort = 25;

        /// <summary>
        /// Construct using given server name/ip and port
        /// </summary>
        /// <param name="server">DNS name or IP address of server, can contain possibly port number, example
        /// "localhost", "localhost:25", "10.1.1.1", "[127.0.0.1]", etc. Use syntax 
        /// host:port with care, the IPv6 addresses contain ':' themselves
        /// </param>
        /// <param name="port">TCP port to connect, used when the server contains no port</param>
        public SmtpClientBase(string server, int port)
        {

            // A null or empty server falls back to "localhost" so the colon check below never sees
            // null.
            if (String.IsNullOrEmpty(server))
                server = "localhost";

            if (server.IndexOf(':') != -1)
            {
                // Split into at most two pieces, so "host:25" gives host and port; an IPv6 literal
                // splits at its first colon and the rest must parse as an int or int.Parse throws.
                string[] parts = server.Split(new char[] { ':' }, 2);
                Server = parts[0];
                Port = int.Parse(parts[1]);
            }
            else
            {
                Server = server;
                Port = port;
            }

            Timeout = TimeSpan.FromSeconds(30);
            RequireAllRecipients = true;
        }

        /// <summary>
        /// Creates with explicit server name and default port (25)
        /// </summary>
        public SmtpClientBase(string server)
            : this(server, DefaultPort)
        {
            // Only this constructor sets these two; the (server, port) constructor leaves them at
            // their type defaults.
            this.CheckRevocation = false;
            this.SslProtocols = SslProtocols.Tls12;
        }

        /// <summary>
        /// Create with default server (localhost) and port (25)
        /// </summary>
        public SmtpClientBase()
            : this("localhost", DefaultPort)
        {
        }

        public SmtpRecipientError[] Send(string from, IEnumerable<string> to, Stream dataStream)
        {
            SmtpResponse[] responses;
            return Send(from, to, dataStream, out responses);
        }

        /// <summary>
        /// Returns one entry per recipient tried, with Exception null for an accepted one.
        /// dataResponses is only assigned when the whole transaction completes; every failure path
        /// throws instead.
        /// </summary>
        public SmtpRecipientError[] Send(string from, IEnumerable<string> to, Stream dataStream, out SmtpResponse[] dataResponses)
        {
            List<SmtpRecipientError> recipientErrors = new List<SmtpRecipientError>();
            
            using (var session = new SmtpSession(this))
            {
                session.Connect();

                try
                {
                    // Rewinds a seekable stream so resending the same stream sends it from the
                    // start; a non-seekable stream is sent from its current position.
                    if (dataStream.CanSeek)
                        dataStream.Position = 0;

                    session.Send(new MailCommand(from));

                    foreach (var address in to) {
                        try
                        {
                            session.Send(new RcptCommand(address));
                            recipientErrors.Add(new SmtpRecipientError { Address = address });
                        }
                        catch (SmtpCommandException ex)
                        {
                            recipientErrors.Add(new SmtpRecipientError { Address = address, Exception = ex });
                            // With RequireAllRecipients the first rejected RCPT aborts the send;
                            // otherwise the rejection is recorded and the loop goes on.
                            if (this.RequireAllRecipients)
                                throw;
                        }
                    }

                    // If no recipient was accepted there is nothing to deliver, so the first
                    // rejection is rethrown before DATA. An empty recipient list skips this and
                    // reaches DATA with no RCPT.
                    if (recipientErrors.Count > 0 && recipientErrors.Find(x => x.Exception == null) == null)
                        throw recipientErrors[0].Exception;

                    session.Send(new DataCommand());

                    // Dot-stuffing keeps a body line that starts with "." from being read by the
                    // server as the end-of-data marker; the using disposes the writer before the
                    // end command is sent.
                    using (var dsw = new Mail.Streams.DotStufferStream(session.GetStream(), true, true))
                    {    
                        StreamHelper.Copy(dataStream, dsw);
                    }

                    var endCmd = new EndDataCommand();

                    session.Send(endCmd);

                    dataResponses = endCmd.Responses;
                }
                catch (SocketException e)
                {
                    throw new SmtpException("Failed to connect to remote host: " + e.Message, e);
                }
                catch (Exception e)
                {
                    // Command failures pass through unchanged so callers can see the server reply;
                    // any other error is wrapped.
                    if (e is SmtpCommandException)
                        throw;

                    throw new SmtpException("SMTP internal error", e);
                }
            }
            return recipientErrors.ToArray();
        }

        
        public string Server { get; set; }

        public int Port { get; set; }

        public bool EnableSsl { get; set; }

        public bool IgnoreSslErrors { get; set; }

        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// FQDN to speficy in EHLO command instead of server.FQDN(),
        /// Useful for direct connection to SMTP relay servers, such as with DnsClient
        /// </summary>
        public string HostFQDN { get; set; }

        public SslProtocols SslProtocols { get; set; }

        public bool CheckRevocation { get; set; }

        /// <summary>
        /// true if every recipient should be accepted by the server prior to sending data
        /// Default is true.
        /// </summary>
        public bool RequireAllRecipients { get; set; }

        public event EventHandler<SmtpEventArguments> Progress;

        public override string ToString()
        {
            return string.Format("smtp{2}://{0}:{1}", Server, Port, EnableSsl ? "s" : "");
        }

        public ICredentialsByHost Credentials { get; set; } 


        internal void OnProgress(bool output, string line)
        {
            // Copies the delegate first so an unsubscribe on another thread between the check and
            // the call cannot leave it null.
            var progress = this.Progress;
            if (progress != null)
            {
                progress(this, new SmtpEventArguments { IsOutput = output, Data = line });
            }
        }

    }
}
