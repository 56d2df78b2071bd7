/*
 * Test HTTP server that binds to a free loopback port and records every request on a background
 * thread. It finds the port by briefly opening a TcpListener on port 0, then gives that port to an
 * HttpListener. Each request's method, unescaped path, body and whether the body arrived whole are
 * appended to Received under a lock, which WaitFor also takes when polling. Every request is
 * answered with the current Status; Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Obrabex.Libraries.Transfers.Tests
{
    /// <summary>An HTTP upload location on 127.0.0.1: keeps each request's method, path and body, answers with Status.</summary>
    internal sealed class UploadServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<(string Method, string Path, byte[] Body, bool Complete)> Received = new List<(string, string, byte[], bool)>();
        public int Status = 201;
        public string Url { get; }

        public UploadServer()
        {
            // Port 0 lets the operating system choose a free port, which is read back and released
            // before the HttpListener claims it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // Background thread, so it does not keep the test process alive.
            new Thread(loop) { IsBackground = true }.Start();
        }

        private void loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose has closed the listener, and the loop then ends.
                try { ctx = _listener.GetContext(); } catch { return; }
                var body = new MemoryStream();
                var complete = true;
                // A read that fails, for example when the client stops sending partway, marks the
                // body as incomplete but still records what arrived.
                try { ctx.Request.InputStream.CopyTo(body); } catch (Exception) { complete = false; }
                // Also incomplete when fewer bytes arrived than the request's Content-Length
                // announced.
                complete &= body.Length == ctx.Request.ContentLength64;
                lock (Received) Received.Add((ctx.Request.HttpMethod, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath), body.ToArray(), complete));
                // Errors while answering are ignored, since the client may already have gone.
                try { ctx.Response.StatusCode = Status; ctx.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>Waits (at most 10 s) until n requests have arrived.</summary>
        public void WaitFor(int n)
        {
            // Polls every 20 ms and throws with the count seen if fewer than n requests arrive in
            // time.
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                lock (Received) if (Received.Count >= n) return;
                Thread.Sleep(20);
            }
            throw new TimeoutException("requests: " + Received.Count);
        }

        public void Dispose() => _listener.Close();
    }
}
