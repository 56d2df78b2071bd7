/*
 * Provides opt-in diagnostics for the client library: trace logging gated by Enabled, proxy and
 * Windows identity dumps, and fault injection. Fault rules are parsed once from the CSLib.ExInfo
 * app setting when the class initializes. Callback then counts calls per method name and throws a
 * configured exception when a rule matches; otherwise it returns its argument unchanged. All
 * logging goes through Log(string), which prefixes every line and swallows its own failures.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	static class DebugInfo
	{
		class ExcInfo
		{
			public string Filter;
			public int ThrowAt;
			public int Period;
			public string[] ExTypes;
		}

		/// <summary>
		/// Each ';'-separated entry is filter,throwAt:period or filter,period, followed by optional
		/// exception type names, and entries without a comma are skipped. With one number, ThrowAt
		/// is Period-1, so "Save,3" fires on the 3rd, 6th and 9th call. Period is clamped to at
		/// least 1 only after ThrowAt is derived.
		/// </summary>
		static ExcInfo[] parseExcCount()
		{
			string val = ConfigurationManager.AppSettings["CSLib.ExInfo"];
			if (val == null)
				return null;
			List<ExcInfo> list = new List<ExcInfo>();
			foreach (string s in val.Split(';'))
			{
				string[] parts = s.Split(',');
				if (parts.Length >= 2)
				{
					ExcInfo info = new ExcInfo();
					info.Filter = parts[0];
					string[] parts2 = parts[1].Split(':');
					if (parts2.Length == 2)
					{
						info.ThrowAt = int.Parse(parts2[0]);
						info.Period = int.Parse(parts2[1]);
					}
					else
					{
						info.Period = int.Parse(parts2[0]);
						info.ThrowAt = info.Period - 1;
					}
					if (info.Period < 1)
						info.Period = 1;
					info.ExTypes = new string[parts.Length - 2];
					for (int i = 2; i < parts.Length; i++)
						info.ExTypes[i - 2] = parts[i];

					list.Add(info);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Keyed by the method string passed to Callback, and also used as the lock that guards
		/// both counting and rule matching.
		/// </summary>
		static readonly Dictionary<string, int> s_callCount = new Dictionary<string, int>();
		static readonly ExcInfo[] s_excCount = parseExcCount();

		public static bool Enabled { get; set; }

		public static T Callback<T>(string method, T retv)
		{
			if (s_excCount != null)
			{
				lock (s_callCount)
				{
					int count;
					s_callCount.TryGetValue(method, out count);
					s_callCount[method] = count + 1;

					Log("Callback: {0}(...) - call #{1}", method, count+1);

					foreach (var info in s_excCount)
					{
						// count is the zero-based number of earlier calls. For
						// "Get,1:2,IOException,TimeoutException", counts 1, 3 and 5 throw, and n =
						// count/Period = 0, 1, 2 rotates through IOException, TimeoutException,
						// IOException.
						if (method.Contains(info.Filter) && count % info.Period == info.ThrowAt)
						{
							string exTypeName = "Exception";
							if (info.ExTypes.Length > 0)
							{
								int n = count / info.Period;
								exTypeName = info.ExTypes[n % info.ExTypes.Length];
							}

							Type exType = Type.GetType(exTypeName, false);
							if (exType == null)
								exType = Type.GetType("System." + exTypeName, false);
							if (exType == null)
								exType = Type.GetType("System.Net." + exTypeName, false);
							if (exType == null)
								exType = Type.GetType("System.IO." + exTypeName, false);
							if (exType == null) //fallback
								exType = typeof(Exception);
							// Type.GetType with a bare name searches only the calling assembly and
							// the core library, so WebException is mapped directly.
							if (exTypeName == "WebException")
								exType = typeof(WebException);

							Log("Callback: {0}(...) - throwing an exception of type {1}", method, exType.Name);
							// The chosen type needs a constructor that takes a single string
							// message.
							throw (Exception) Activator.CreateInstance(exType, $"Test {exType} occurred during #{count+1} call of {method}");
							
						}
					}
				}
			}
			else
			{
				Log("Callback: {0}(...). ", method);
			}
			return retv;
		}

		public static void Log(string format, params object[] args)
		{
			if (!Enabled)
				return;
			Log(string.Format(format, args));
		}

		public static void Log(string text)
		{
			if (!Enabled)
				return;
			if (text == null)
				return;
			try
			{
				string cleanText = LogEventTools.AddPrefixPerLine(text, "CSLib: ").TrimEnd();
				Trace.WriteLine(cleanText);
			}
			catch
			{
				//don't let logging break anything else
			}
		}

		public static void WriteProxy(Uri uri, IWebProxy iWebProxy)
		{
			if (!Enabled)
				return;
			if (iWebProxy == null)
			{
				Log("Proxy for '{0}' is NULL", uri);
				return;
			}

			Log("Proxy for '{0}' is {1}", uri, iWebProxy.GetProxy(uri));
		}

		internal static void WriteIdentity()
		{
			try
			{
				if (!Enabled)
					return;
				if (Environment.OSVersion.Platform != PlatformID.Win32NT)
					return;

				// GetCurrent(true) returns null when the thread is not impersonating, and formatId
				// prints that as null.
				using (WindowsIdentity currentId = WindowsIdentity.GetCurrent(false))
				using (WindowsIdentity impersonatingId = WindowsIdentity.GetCurrent(true))
				{
					Log("Identity: {0}", formatId(currentId));
					Log("Identity (Imp): {0}", formatId(impersonatingId));
				}
			}
			catch { }
		}

		private static string formatId(WindowsIdentity id1)
		{
			if (id1 != null)
				return string.Format("[ UID={0}, SID={1}, AuthType={2} ]", id1.Name, id1.User, id1.AuthenticationType);
			return "null";
		}
	}
}
