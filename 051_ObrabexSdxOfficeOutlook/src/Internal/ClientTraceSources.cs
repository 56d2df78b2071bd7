/*
 * Builds named trace sources that write to one shared log file under the temp folder, each at the
 * level taken from the user's logging setting. The static constructor creates the listener before
 * any Create call. Create caches sources by name under a lock. ResetSwitchLevel reapplies the
 * current setting to every cached source and attaches the listener to the global Trace listeners
 * only at Verbose.
 */
using Obrabex.Common.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class ClientTraceSources
    {
        private static Dictionary<string, TraceSourceEx> s_sources = new Dictionary<string, TraceSourceEx>();
        private static SharedReadableTraceListener s_listener;
        private static object s_lock = new object();

        static ClientTraceSources()
        {
            var options =
                    ReadableTraceOutputOptions.Credentials |
                    ReadableTraceOutputOptions.IdSiblingLogLevel |
                    ReadableTraceOutputOptions.ExtendedExceptions |
                    ReadableTraceOutputOptions.SiblingLogs;

            var path1 = Path.GetTempPath();
            var path2 = Path.Combine(path1, "switch\\logs");
            var path3 = Path.Combine(path2, getLogfilename());

            s_listener = new SharedReadableTraceListener("{newlog:daily}" + path3, SharedWriterOptions.AutoFlush);
            s_listener.ExtraOptions = options;
            s_listener.TraceOutputOptions = TraceOptions.DateTime;

            if (getTraceLevel() == "Verbose")
            {
                Trace.Listeners.Add(s_listener);
            }
        }

        public static void ResetSwitchLevel()
        {
            foreach (var source in s_sources)
            {
                source.Value.Switch = new SourceSwitch(source.Key, getTraceLevel());
            }

            // The listener is added only when the level is Verbose and it is not already present,
            // and removed only when the level is not Verbose and it is present, so it is never
            // added twice.
            if (getTraceLevel() == "Verbose" && !Trace.Listeners.Contains(s_listener))
            {
                Trace.Listeners.Add(s_listener);
            }
            else
            {
                if(getTraceLevel() != "Verbose" && Trace.Listeners.Contains(s_listener))
                {
                    Trace.Listeners.Remove(s_listener);
                }
            }
        }

        private static string getLogfilename()
        {
            string filename = "switch";

            // If reading the process module fails, the default name is kept.
            try
            {
                string processName = Process.GetCurrentProcess().MainModule.ModuleName;

                // Keeps only the part before the first dot, so "app.exe" gives "app"; a name that
                // starts with a dot or has no dot is kept whole.
                int firstDotIndex = processName.IndexOf(".");
                if (firstDotIndex > 0)
                {
                    processName = processName.Substring(0, firstDotIndex);
                }

                filename = processName;
            }
            catch { }

            return filename.ToLower() + "-{time:yyyyMMdd}.log";
        }

        private static string getTraceLevel()
        {
            try
            {
                // Maps the numeric setting to a SourceSwitch level name; any other value, or a
                // failure reading the setting, yields Off.
                switch (SdxUserSettings.LoggingLevel)
                {
                    case 1: return "Information";
                    case 2: return "Error";
                    case 3: return "Warning";
                    case 4: return "Verbose";
                    default: return "Off";
                }
            }
            catch { }

            return "Off";
        }

        public static TraceSourceEx Create(string name)
        {
            lock (s_lock)
            {
                // Only the first request for a name creates the source and attaches the shared
                // listener; later calls return the cached instance without changing its switch.
                if (!s_sources.ContainsKey(name))
                {
                    var source = TraceSourceEx.Create(name);
                    
                    source.Listeners.Add(s_listener);
                    s_sources.Add(name, source);

                    source.Switch = new SourceSwitch(name, getTraceLevel());

                }

                return s_sources[name];
            }
        }
    }
}
