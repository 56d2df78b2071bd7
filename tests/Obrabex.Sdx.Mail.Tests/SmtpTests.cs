/*
 * Drives SmtpClientBase against a scripted single-connection server on the loopback interface.
 * Serve starts a listener and a background task that answers each command and records every line
 * it receives. Tests send mail, then check the client's results and the recorded lines. Reading
 * the task's Result waits for the session to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Obrabex.Sdx.Mail.Smtp;
using Xunit;

public class SmtpTests
{
    /// <summary>A one-connection SMTP server on 127.0.0.1; returns the lines it received.</summary>
    static (int port, Task<List<string>> received) Serve(string ehloReply, Func<string, string> rcptReply)
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint once the
        // listener has started.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var task = Task.Run(() =>
        {
            var lines = new List<string>();
            try
            {
                using (var client = listener.AcceptTcpClient())
                using (var s = client.GetStream())
                {
                    // A client that stalls makes ReadLine fail after 10 seconds instead of
                    // hanging. The failure then surfaces when a test reads Result.
                    client.ReceiveTimeout = 10000;
                    var r = new StreamReader(s, Encoding.ASCII);
                    var w = new StreamWriter(s, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    w.WriteLine("220 test");
                    // In data mode, every line is recorded verbatim, dot-stuffed ones included,
                    // and only a lone "." ends it with a 250.
                    bool data = false;
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        lines.Add(line);
                        if (data)
                        {
                            if (line == ".") { data = false; w.WriteLine("250 queued"); }
                        }
                        else if (line.StartsWith("EHLO")) w.WriteLine(ehloReply);
                        else if (line.StartsWith("AUTH")) w.WriteLine("235 ok");
                        else if (line.StartsWith("RCPT")) w.WriteLine(rcptReply(line));
                        else if (line == "DATA") { data = true; w.WriteLine("354 go"); }
                        else if (line == "QUIT") { w.WriteLine("221 bye"); break; }
                        else w.WriteLine("250 ok");
                    }
                }
            }
            finally
            {
                // The listener is stopped whether the session ended by QUIT, by a closed
                // connection or by an error, so it serves just one connection.
                listener.Stop();
            }
            return lines;
        });
        return (((IPEndPoint)listener.LocalEndpoint).Port, task);
    }

    [Fact]
    public void SendsWithAuthAndDotStuffing()
    {
        // The EHLO reply is two lines in one write, and its last line advertises AUTH PLAIN. Any
        // RCPT naming bad@ gets 550.
        var (port, received) = Serve("250-test\r\n250 AUTH LOGIN PLAIN", l => l.Contains("bad@") ? "550 no such user" : "250 ok");
        // With RequireAllRecipients off, one rejected recipient does not stop the message going to
        // the others.
        var client = new SmtpClientBase("127.0.0.1", port) { Credentials = new NetworkCredential("user", "pw"), RequireAllRecipients = false };
        // Lines starting with "." must gain a second dot, so ".first" becomes "..first" and a lone
        // "." becomes "..". The final "last" has no CRLF, yet it must arrive as its own line
        // before the terminating ".".
        var data = new MemoryStream(Encoding.ASCII.GetBytes(".first\r\nmid\r\n.\r\nlast"));
        var errors = client.Send("from@example.com", new[] { "to@example.com", "bad@example.com" }, data, out var responses);

        // Errors line up with the recipients in order: the accepted one has no exception, and the
        // rejected one carries the 550 response.
        Assert.Null(errors[0].Exception);
        Assert.Equal(550, errors[1].Exception.Response.Code);
        Assert.Equal(250, responses[0].Code);
        var lines = received.Result;
        var auth = lines.Find(l => l.StartsWith("AUTH PLAIN "));
        // Substring(11) skips "AUTH PLAIN ". The decoded payload is authorisation id, user and
        // password separated by NULs, and the client sends the user name as the authorisation id.
        Assert.Equal("user\0user\0pw", Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(11))));
        Assert.Contains("MAIL FROM:<from@example.com>", lines);
        int start = lines.IndexOf("DATA") + 1;
        Assert.Equal(new[] { "..first", "mid", "..", "last", "." }, lines.GetRange(start, 5));
    }

    [Fact]
    public void FailsWhenNoRecipientIsAccepted()
    {
        var (port, received) = Serve("250 test", l => "550 no");
        // Host and port are also accepted as one string in host:port form.
        var client = new SmtpClientBase("127.0.0.1:" + port) { RequireAllRecipients = false };
        // When every recipient is refused, Send throws with the last 550 and never reaches DATA.
        var ex = Assert.Throws<SmtpCommandException>(() => client.Send("f@example.com", new[] { "a@example.com" }, new MemoryStream(new byte[1])));
        Assert.Equal(550, ex.Response.Code);
        Assert.DoesNotContain("DATA", received.Result);
    }

    [Fact]
    public void FailsWhenCredentialsAreSetButServerHasNoAuthPlain()
    {
        var (port, received) = Serve("250 test", l => "250 ok");
        var client = new SmtpClientBase("127.0.0.1", port) { Credentials = new NetworkCredential("u", "p") };
        // Credentials are set but the EHLO reply offers no AUTH PLAIN, so Send throws before any
        // MAIL command.
        var ex = Assert.Throws<SmtpException>(() => client.Send("f@example.com", new[] { "a@example.com" }, new MemoryStream()));
        Assert.Contains("AUTH PLAIN", ex.Message);
        Assert.DoesNotContain(received.Result, l => l.StartsWith("MAIL"));
    }

    [Fact]
    public void ConnectionRefusedIsAnSmtpException()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        // Stopping the listener leaves nothing on that port, so the connection is refused and must
        // surface as an SmtpException.
        l.Stop();
        Assert.Throws<SmtpException>(() => new SmtpClientBase("127.0.0.1", port).Send("f@example.com", new[] { "a@example.com" }, new MemoryStream()));
    }
}
