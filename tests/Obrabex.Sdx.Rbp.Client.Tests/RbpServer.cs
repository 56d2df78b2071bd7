/*
 * Serves HTTP on a free loopback port with HttpListener, handling one request at a time on a
 * background loop. Each request is recorded in Calls before its route handler runs, so a handler
 * that counts Where(route) includes the call it is answering. Routes can be swapped at any time
 * because they sit in a concurrent dictionary, and a request with no matching route gets a 404
 * with no body.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>Plays the RBP server on 127.0.0.1 for one test: routes "METHOD path" to a JSON answer and records each call.</summary>
public sealed class RbpServer : IDisposable
{
    public sealed class Call { public string Method, Path, Query, Body, Authorization, UserAgent; }

    private readonly HttpListener _listener = new HttpListener();
    private readonly Task _loop;
    /// <summary>
    /// Counts the tokens issued, so each authentication returns tok1, tok2 and so on.
    /// </summary>
    private int _tokens;
    public readonly ConcurrentQueue<Call> Calls = new ConcurrentQueue<Call>();
    public readonly ConcurrentDictionary<string, Func<Call, (int, string)>> Routes = new ConcurrentDictionary<string, Func<Call, (int, string)>>();
    /// <summary>
    /// The auth route reads this field at each call. A value set in an object initializer after
    /// construction therefore still applies.
    /// </summary>
    public int TokenExpiry = 3600;
    public Uri Address { get; }

    public RbpServer()
    {
        // Port 0 makes the system pick a free port. The probe is stopped so the HttpListener can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = new Uri($"http://127.0.0.1:{port}/");
        Routes["POST authentication/apitoken/from-esi-ticket"] = c => (200, $"{{\"tnpToken\":\"tok{Interlocked.Increment(ref _tokens)}\",\"expiryInSeconds\":{TokenExpiry}}}");
        _listener.Prefixes.Add(Address.ToString());
        _listener.Start();
        _loop = Task.Run(Serve);
    }

    public IEnumerable<Call> Where(string route)
    {
        // The key is the method and the path without its leading slash. The query is excluded, so
        // "POST ingest/state/update" matches whatever the query holds.
        foreach (var c in Calls) if (c.Method + " " + c.Path == route) yield return c;
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            // Once Dispose stops the listener, GetContextAsync throws, and returning here ends the
            // loop.
            try { ctx = await _listener.GetContextAsync().ConfigureAwait(false); }
            catch { return; }
            var rq = ctx.Request;
            var call = new Call
            {
                Method = rq.HttpMethod, Path = rq.Url.AbsolutePath.TrimStart('/'), Query = rq.Url.Query,
                Body = new StreamReader(rq.InputStream, Encoding.UTF8).ReadToEnd(),
                Authorization = rq.Headers["Authorization"], UserAgent = rq.Headers["User-Agent"]
            };
            // The call is queued before its handler runs so the handler's own count includes it.
            Calls.Enqueue(call);
            var (status, json) = Routes.TryGetValue(call.Method + " " + call.Path, out var route) ? route(call) : (404, null);
            ctx.Response.StatusCode = status;
            if (json != null)
            {
                var bytes = Encoding.UTF8.GetBytes(json);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
        // Waits at most 2 seconds for the loop to end.
        _loop.Wait(2000);
    }
}
