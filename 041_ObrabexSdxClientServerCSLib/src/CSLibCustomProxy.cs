/*
 * Acts as an IWebProxy whose real proxy is chosen at construction from app settings. The order of
 * choice is a client-supplied address (if overrides are allowed), then a configured custom
 * address, then WebRequest.DefaultWebProxy, and otherwise the system proxy. In system mode, each
 * thread caches its own proxy and rebuilds it after 30 seconds, or after ResetCachedProxies raises
 * the global generation counter. Every proxy obtained passes through fixProxy, which reflectively
 * finds the PAC script location; a file-based location is rewritten to a localhost URL.
 * translateToHttpUrl registers the file for that URL and starts a background HttpListener thread
 * that serves it. FixDefaultProxy installs an instance as the process-wide default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	public class CSLibCustomProxy : IWebProxy
	{
		/// <summary>
		/// Used only when _useSystem is false. It can be null if DefaultWebProxy was null, in which
		/// case requests go direct.
		/// </summary>
		private IWebProxy _proxy/*=null*/;
		private bool _useSystem = false;
		private ICredentials _credOverride;

		/// <summary>
		/// Measures the age of this thread's cached system proxy for the 30-second refresh.
		/// </summary>
		[ThreadStatic]
		private static Stopwatch st_proxySet;

		[ThreadStatic]
		private static IWebProxy st_proxy;

		private static readonly Object s_proxyLock = new Object();
		/// <summary>
		/// Bumped by ResetCachedProxies. A thread whose st_proxyGeneration is lower rebuilds its
		/// proxy on next access.
		/// </summary>
		private static volatile int s_proxyCutoffGeneration= 0;
		[ThreadStatic]
		private static int st_proxyGeneration = 0;

		private static Thread s_listenerThread;
		/// <summary>
		/// Built once per process: a fixed port plus a random 32-hex-digit path segment, ending in
		/// "/" so generated filenames can be appended.
		/// </summary>
		private static readonly String s_urlBase = String.Format("http://localhost:{0}/{1}/", 43082, Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Maps each generated filename to the local PAC path it serves. It is read and written
		/// only under s_httpListenerState.
		/// </summary>
		private static readonly Dictionary<String,String> s_urlToFilename = new Dictionary<string,string>();
		private static readonly Object s_httpListenerState = new Object();

		public CSLibCustomProxy(String addressOverride, ICredentials credOverride)
		{
			String proxyType = ConfigurationManager.AppSettings["CSLib.ProxyType"];
			// A missing setting counts as true; a value that is not "True" or "False" makes
			// bool.Parse throw.
			bool allowOverride = bool.Parse(ConfigurationManager.AppSettings["CSLib.AllowOverride"] ?? bool.TrueString);
			String address = ConfigurationManager.AppSettings["CSLib.Proxy"];
			// The client's address wins only when it is non-empty and overrides are allowed;
			// otherwise the configured choices below apply.
			if (!String.IsNullOrEmpty(addressOverride) && allowOverride)
			{
				ServiceConnection.TraceProxy(String.Format("CustomProxy() : using client-provided proxy {0}", addressOverride));
				// The false argument means local addresses are not bypassed. Credentials fall back
				// to the process default credentials.
				_proxy = new WebProxy(addressOverride, false);
				_proxy.Credentials = credOverride ?? CredentialCache.DefaultCredentials;
				fixProxy(_proxy);
			}
			else if ((proxyType == "Custom") && !String.IsNullOrEmpty(address))
			{
				ServiceConnection.TraceProxy(String.Format("CustomProxy() : using custom proxy {0}", address));
				_proxy = new WebProxy(address, false);
				_proxy.Credentials = credOverride ?? CredentialCache.DefaultCredentials;
				fixProxy(_proxy);
			}
			else if (proxyType == "DefaultWebProxy")
			{
				_proxy = WebRequest.DefaultWebProxy;
				fixProxy(_proxy);
				ServiceConnection.TraceProxy("CustomProxy() : using DefaultWebProxy");
			}
			else
			{
				_useSystem = true;
				_credOverride = credOverride;
				ServiceConnection.TraceProxy("CustomProxy() : using SystemWebProxy (IE settings)");
			}
		}

		/// <summary>
		/// Returns the fixed proxy directly. In system mode it returns this thread's cached proxy,
		/// rebuilding it when missing, older than 30 seconds or older than the reset generation.
		/// </summary>
		IWebProxy Proxy
		{
			get
			{
				if (!_useSystem)
					return _proxy;

				// The cached state is per thread, but a single lock covers every thread's rebuild.
				lock (s_proxyLock)
				{
					if (
						(st_proxy == null) ||
						(st_proxySet == null) ||
						(st_proxySet.Elapsed.TotalSeconds > 30.0) ||
						(s_proxyCutoffGeneration > st_proxyGeneration)
					)
					{
						st_proxy = WebRequest.GetSystemWebProxy();
						fixProxy(st_proxy);
						if (_credOverride != null)
							st_proxy.Credentials = _credOverride;
						else
							st_proxy.Credentials = CredentialCache.DefaultCredentials;
						st_proxySet = Stopwatch.StartNew();
						// Records the generation this proxy was built at, so a later reset is
						// detected.
						st_proxyGeneration = s_proxyCutoffGeneration;
					}
					// The per-thread proxy is shared between instances, so apply this instance's credentials.
					st_proxy.Credentials = _credOverride ?? CredentialCache.DefaultCredentials;
			
					return st_proxy;
				}
			}
		}

		//Often environments can change, so invalidate cached proxies when connection is reset
		public static void ResetCachedProxies()
		{
			ServiceConnection.TraceProxy("CustomProxy() : Resetting all cached proxies");
			// Does not touch existing proxies; each thread rebuilds lazily on its next Proxy
			// access.
			s_proxyCutoffGeneration++;
		}

		public ICredentials Credentials
		{
			get
			{
				IWebProxy proxy = this.Proxy;
				return proxy != null ? proxy.Credentials : null;
			}
			set
			{
				IWebProxy proxy = this.Proxy;
				if (proxy != null)
					proxy.Credentials = value;
				// Stored so that, in system mode, the credential reapplied on every Proxy access
				// and on every rebuild is this value.
				_credOverride = value;
			}
		}

		public Uri GetProxy(Uri destination)
		{
			IWebProxy p = this.Proxy;
			// With no proxy the destination itself is returned, meaning a direct connection.
			Uri result = p == null ? destination : p.GetProxy(destination);
			ServiceConnection.TraceProxy(String.Format("CustomProxy::GetProxy({0})=> returned {1}", destination, result));
			return result;
		}

		public bool IsBypassed(Uri host)
		{
			IWebProxy p = this.Proxy;
			// A missing proxy reports every host as bypassed.
			bool result = (p == null) || p.IsBypassed(host);
			ServiceConnection.TraceProxy(String.Format("CustomProxy::IsBypassed({0})=> returned {1}", host, result));
			return result;
		}


		/// <summary>
		/// Returns true only when a file-based PAC location was replaced. It reaches the non-public
		/// internals of WebProxy (its webProxy field, ScriptEngine property and
		/// AutomaticConfigurationScript), returns false at the first one that is absent, and logs
		/// any exception and returns false.
		/// </summary>
		private static bool fixProxy(IWebProxy proxy)
		{
			if (proxy == null)
				return false;

			try
			{
				//need to reflectively access the proxy and update the bit that contains the URI for PAC files,
				//so that a file:/// PAC location is served over HTTP instead
				WebProxy webProxy = proxy as WebProxy ?? proxy.GetType().InvokeMember("webProxy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, proxy, null) as WebProxy;
				if (webProxy == null)
					return false;
				object scriptEngine = webProxy.GetType().InvokeMember("ScriptEngine", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, webProxy,null);
				if (scriptEngine == null)
					return false;
				PropertyInfo prop = scriptEngine.GetType().GetProperty("AutomaticConfigurationScript", BindingFlags.NonPublic | BindingFlags.Instance);
				if (prop == null)
					return false;
				Uri oldValue;
				try
				{
					// If the property getter throws, the underlying field is read instead; the new
					// value is still written through the property.
					oldValue= prop.GetValue(scriptEngine, null) as Uri;
				}
				catch
				{
					FieldInfo field = scriptEngine.GetType().GetField("automaticConfigurationScript", BindingFlags.NonPublic | BindingFlags.Instance);
					if (field == null)
						return false;

					oldValue= field.GetValue(scriptEngine) as Uri;
				}

				Uri newValue = translateToHttpUrl(oldValue);
				if (newValue == null)
					return false;

				ServiceConnection.TraceProxy(String.Format("FixPac : Translating PAC location from {0} to {1}", oldValue, newValue));
				prop.SetValue(scriptEngine, newValue, null);

				return true;
			}
			catch (Exception err)
			{
				ServiceConnection.TraceProxy(String.Format("FixPac : Failed to patch proxy. Error: {0}/{1}", err.GetType().Name, err.Message));
			}


			//fall through - do nothing
			return false;
		}

		private static Uri translateToHttpUrl(Uri fileUrl)
		{
			// Only file URLs get a replacement, and only where HttpListener works on this
			// platform.
			if ((fileUrl == null) || (fileUrl.Scheme != "file") || !HttpListener.IsSupported)
				return null;

			lock (s_httpListenerState)
			{
				//base64 encoded filenames, with - instead of / sequences, plus .js extension
				String filename = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileUrl.LocalPath)).Replace("/", "-") + ".js";

				// Registering the same path again overwrites the entry with the same value.
				s_urlToFilename[filename] = fileUrl.LocalPath;
				// The listener thread is (re)started whenever none exists or the previous one has
				// ended, for example after a listener error.
				if ((s_listenerThread == null) || (!s_listenerThread.IsAlive))
				{
					s_listenerThread = new Thread(httpListenerThread);
					s_listenerThread.IsBackground = true;
					s_listenerThread.Start();
				}
				try
				{
					// The file's last write time in hex is added as a query string, so the URL
					// changes when the file does. The server ignores the query and looks up only
					// the path.
					String lastWriteTick = new FileInfo(fileUrl.LocalPath).LastWriteTimeUtc.ToFileTimeUtc().ToString("x");
					return new Uri(s_urlBase + filename + "?" + lastWriteTick);
				}
				catch { }
				//fallback with no tick - will serve file without caching
				return new Uri(s_urlBase + filename);
			}
		}

		/// <summary>
		/// Serves registered PAC files from s_urlBase until the listener fails. Each request is
		/// handled on the thread pool; registered, existing files get 200 with their bytes, and
		/// everything else gets 404. A failure to start, such as the port being taken, is logged
		/// and the thread ends.
		/// </summary>
		private static void httpListenerThread(object obj)
		{
			HttpListener listener = new HttpListener();
			listener.IgnoreWriteExceptions = true;
			listener.Prefixes.Add(s_urlBase);
			
			try
			{
				listener.Start();
				ServiceConnection.TraceProxy(String.Format("FixPac : HTTP server started at {0}", s_urlBase));

				while (true)	//break within try{} will shut down server and allow thread to finish cleanly
				{
					try
					{
						HttpListenerContext request= listener.GetContext();

						ThreadPool.QueueUserWorkItem((object o) =>
						{
							HttpListenerContext ctx = request;
							String filename = null;
							byte[] bytes = null;

							lock (s_httpListenerState)
							{
								try
								{
									// The last path segment is the generated filename. It must
									// contain ".js", be registered and still exist on disk to be
									// served.
									String path = Path.GetFileName(ctx.Request.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped));
									if (path.Contains(".js") && s_urlToFilename.TryGetValue(path, out filename) && File.Exists(filename))
									{
										bytes = File.ReadAllBytes(filename);
										ServiceConnection.TraceProxy(String.Format("FixPac : served '{0}' over HTTP", filename));
									}
								}
								catch {}
							}

							if (bytes != null)
								ctx.Response.StatusCode = (int)HttpStatusCode.OK;
							else
							{
								ctx.Response.StatusCode = (int)HttpStatusCode.NotFound;
								bytes = Encoding.UTF8.GetBytes("404 NotFound");
								ServiceConnection.TraceProxy(String.Format("FixPac : {0} not found", ctx.Request.Url));
							}
							// The same write path serves both the file bytes and the 404 text.
							ctx.Response.ContentLength64 = bytes.Length;
							ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
							ctx.Response.Close();
						}, request);
					}
					catch (HttpListenerException lex)
					{
						ServiceConnection.TraceProxy(String.Format("FixPac : HTTP server exception: {0}", lex.Message));
						// A listener or invalid-operation error ends the loop, and the finally
						// block stops and closes the listener; the next translateToHttpUrl call
						// starts a new thread.
						break;
					}
					catch (InvalidOperationException oex)
					{
						ServiceConnection.TraceProxy(String.Format("FixPac : HTTP server invalid operation: {0}", oex.Message));
						break;
					}
				}
			}
			catch (Exception err)
			{
				ServiceConnection.TraceProxy(String.Format("FixPac : Failed to start HTTP server at {0}. Error: {1}/{2}", s_urlBase, err.GetType().Name, err.Message));
			}
			finally
			{
				try
				{
					if(listener.IsListening)
						listener.Stop();
					listener.Close();
					ServiceConnection.TraceProxy(String.Format("FixPac : Listener at {0} shutdown", s_urlBase));
				}
				catch {}
			}
		}

		/// <summary>
		/// Idempotent: it replaces the default only if it is not already a CSLibCustomProxy. The
		/// new instance has no override, so configuration alone picks its proxy.
		/// </summary>
		internal static void FixDefaultProxy()
		{
			if (!(WebRequest.DefaultWebProxy is CSLibCustomProxy))
			{
				ServiceConnection.TraceProxy("FixPac : Replacing default proxy");
				WebRequest.DefaultWebProxy = new CSLibCustomProxy(null, null);
			}
		}



	}
}
