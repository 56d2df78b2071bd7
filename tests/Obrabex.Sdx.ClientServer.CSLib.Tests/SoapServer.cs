/*
 * Test SOAP 1.2 server on a free loopback port, found the same way as UploadServer. A background
 * thread reads each request and takes the operation name from the action. It records the name and
 * the request text under a lock on Operations, and wraps the body returned by the answer function
 * in a SOAP envelope. Fault bodies are sent with status 500, others with 200. Result and Fault
 * build typical bodies for answer functions to return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Obrabex.Sdx.ClientServer.CSLib.Tests
{
    /// <summary>A SOAP 1.2 listener on 127.0.0.1 answering each operation (from the action) with a given body.</summary>
    internal sealed class SoapServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, string, string> _answer;
        private readonly Thread _thread;
        public readonly List<string> Operations = new List<string>();
        public readonly List<string> Requests = new List<string>();
        public string Url { get; }

        /// <param name="answer">(operation, request) → inner body XML; a body starting with "&lt;s:Fault" is sent as a fault.</param>
        public SoapServer(Func<string, string, string> answer)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _answer = answer;
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _thread = new Thread(loop) { IsBackground = true };
            _thread.Start();
        }

        private void loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                string request;
                using (var r = new StreamReader(ctx.Request.InputStream)) request = r.ReadToEnd();
                // Takes the first run of letters between a '/' and a closing quote. An action
                // ending in ".../cp/1/Login" gives "Login", and with no match the operation is the
                // empty string.
                var op = Regex.Match(ctx.Request.ContentType + " " + ctx.Request.Headers["SOAPAction"], "/([A-Za-z]+)\"").Groups[1].Value;
                lock (Operations) { Operations.Add(op); Requests.Add(request); }
                var body = _answer(op, request);
                var xml = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body>" + body + "</s:Body></s:Envelope>";
                var bytes = Encoding.UTF8.GetBytes(xml);
                // Faults go out with HTTP 500, as the SOAP 1.2 HTTP binding expects.
                ctx.Response.StatusCode = body.StartsWith("<s:Fault") ? 500 : 200;
                ctx.Response.ContentType = "application/soap+xml; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// For op "Ping" and value "true", this gives a PingResponse element in the cp namespace
        /// wrapping a PingResult that holds "true".
        /// </summary>
        public static string Result(string op, string value, string ns = "http://sdx.obrabex.com/namespace/cp/1") =>
            "<" + op + "Response xmlns=\"" + ns + "\"><" + op + "Result>" + value + "</" + op + "Result></" + op + "Response>";

        /// <summary>
        /// Fault with a Sender code, code as the first subcode and subCode nested inside it, the
        /// reason text "denied", and detail placed inside CPFaultDetails.
        /// </summary>
        public static string Fault(string code, string subCode, string detail = "") =>
            "<s:Fault><s:Code><s:Value>s:Sender</s:Value><s:Subcode><s:Value>" + code + "</s:Value><s:Subcode><s:Value>" + subCode +
            "</s:Value></s:Subcode></s:Subcode></s:Code><s:Reason><s:Text xml:lang=\"en\">denied</s:Text></s:Reason>" +
            "<s:Detail><CPFaultDetails xmlns=\"http://sdx.obrabex.com/namespace/data/1\">" + detail + "</CPFaultDetails></s:Detail></s:Fault>";

        /// <summary>
        /// Stopping and closing the listener makes GetContext throw, so the loop returns; Join then
        /// waits up to 2 s for the thread to end.
        /// </summary>
        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
            _thread.Join(2000);
        }
    }
}
