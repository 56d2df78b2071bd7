/*
 * Sets up process-wide tracing to a timestamped log file and keeps diagnostic switches in
 * appSettings of .NET configuration files. The SwitchApplicationLogger constructor reads
 * SwitchDiagnosticsSettings and may remove the default trace listener. It then adds a file
 * listener when the DebugTrace key or a machine-wide registry value turns logging on. Its
 * unhandled-exception handler writes an ExceptionDumper report both to Trace and to a file in the
 * temp folder. The settings classes reopen the configuration file on every access, and derived
 * classes add typed boolean and enum keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace Obrabex.Common.Diagnostics
{
    public class SwitchApplicationLogger
    {
        public const string DefaultLogLocation = @"c:\ObrabexLogs";

        public const string ObrabexServiceLog = "ObrabexService";
        public const string ObrabexTrayLog = "ObrabexTray";
        public const string PackageCreatorLog = "PackageCreator";
        public const string PackageLibraryLog = "PackageLibrary";

        private const string LogExtension = "log";

        private readonly string _logName;

        public SwitchApplicationLogger(string name)
        {
            var switchSettings = new SwitchDiagnosticsSettings();

            var logLocation = String.IsNullOrEmpty(switchSettings.LogLocation) ? DefaultLogLocation : switchSettings.LogLocation;
            _logName = name;
            // The file name follows the pattern "<name>-ddMMyy-HHmmss.log". It is fixed when the
            // logger is constructed, so each logger writes to a single file.
            var fileName = Path.Combine(logLocation, string.Format("{0}-{1}.{2}", _logName, DateTime.Now.ToString("ddMMyy-HHmmss"), LogExtension));

            // The listener named "Default" is kept only if DefaultTraceListener parses as true. A
            // missing or unparsable value removes it.
            if (!switchSettings.DefaultTraceListener)
            {
                Trace.Listeners.Remove("Default");
            }

            // Logging is also turned on when HKLM\Software\ObrabexQA has a Logging value whose
            // text parses as the integer 1. A missing key or value, or any other number, leaves it
            // off.
            var loggingEnabledInRegistry = false;
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\ObrabexQA", false))
            {
                var value = (key == null) ? null : key.GetValue("Logging");
                if (value != null)
                {
                    int loggingState;
                    if (int.TryParse(value.ToString(), out loggingState))
                    {
                        loggingEnabledInRegistry = loggingState == 1;
                    }
                }
            }

            // Trace.Listeners is process-global, so each logger constructed while logging is on
            // adds another listener with its own file. AutoFlush pushes every write through at
            // once.
            if (switchSettings.Trace || loggingEnabledInRegistry)
            {
                Trace.AutoFlush = true;
                // don't dispose - we are using it in the global scope - we don't want to release this
                var readableTraceOutputListener = new SharedReadableTraceListener(fileName);
                readableTraceOutputListener.TraceOutputOptions = TraceOptions.ThreadId | TraceOptions.DateTime;
                readableTraceOutputListener.ExtraOptions = ReadableTraceOutputOptions.FailCallstack | ReadableTraceOutputOptions.EventType;
                var textListener = readableTraceOutputListener;
                Trace.Listeners.Add(textListener);
            }
        }

        /// <summary>
        /// Has the signature of an AppDomain.UnhandledException handler. If ExceptionObject is not
        /// an Exception, the dump is empty, but the file is still written.
        /// </summary>
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This is the version of the assembly that contains this class, not the version of the
            // host executable.
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            var sb = new StringBuilder();
            sb.AppendFormat("Code 10: Switch Version {0}.{1} (Build {2}) ", ver.Major, ver.Minor, ver.Build);
            sb.AppendFormat(".NET Version: {0}", Environment.Version);

            var dump = ExceptionDumper.Dump(sb.ToString(), e.ExceptionObject as Exception);
            Trace.WriteLine(dump);
            var logLocation = Path.Combine(Path.GetTempPath(), string.Format("{0}-Unhandled-{1}.{2}", _logName, DateTime.Now.ToString("ddMMyy-HHmmss"), LogExtension));
            File.WriteAllText(logLocation, dump);
        }
    }

    /// <summary>
    /// With no path, the settings come from the running executable's own config file; otherwise
    /// they come from the given file. m_config stays null until ReadConfiguration runs.
    /// </summary>
    public class ApplicationDiagnosticSettings
    {
        private readonly string m_filePath;

        public bool HasFile
        {
            get
            {
                ReadConfiguration();
                return m_config.HasFile;
            }
        }

        public ApplicationDiagnosticSettings() {}

        public ApplicationDiagnosticSettings(string filePath)
            : this()
        {
            m_filePath = filePath;
        }

        protected System.Configuration.Configuration m_config;

        /// <summary>
        /// Reloads from disk on every call, so values are never cached between accesses and edits
        /// made by other processes are seen.
        /// </summary>
        internal void ReadConfiguration()
        {
            m_config = string.IsNullOrEmpty(m_filePath) ? System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None) : System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = m_filePath }, System.Configuration.ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Removing the key before adding it replaces an existing entry rather than duplicating it.
        /// The file is saved on every call.
        /// </summary>
        public void SetConfigurationValue(string key, string value)
        {
            // ensure that the config has been loaded
            ReadConfiguration();

            var kvele = new System.Configuration.KeyValueConfigurationElement(key, value);
            m_config.AppSettings.Settings.Remove(key);
            m_config.AppSettings.Settings.Add(kvele);
            m_config.Save();
        }

        /// <summary>
        /// Saves whatever configuration was last loaded and loads nothing itself, so it needs an
        /// earlier get or set on this instance.
        /// </summary>
        public void Save()
        {
            m_config.Save();
        }

        public string GetConfigurationValue(string key)
        {
            // ensure that the config has been loaded
            ReadConfiguration();
            if (m_config.AppSettings.Settings != null && m_config.AppSettings.Settings[key] != null)
                return m_config.AppSettings.Settings[key].Value;
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// Booleans are stored as "True" or "False". When read back, text that is missing or not a
    /// boolean reads as false.
    /// </summary>
    public class SwitchDiagnosticsSettings : ApplicationDiagnosticSettings
    {
        private const string LogLocationKey = "LogLocation";
        private const string TraceKey = "DebugTrace";
        private const string DefaultTraceListenerKey = "DefaultTraceListener";

        public SwitchDiagnosticsSettings() {}

        public SwitchDiagnosticsSettings(string filePath)
            : base(filePath) {}


        /// <summary>
        /// Get/Set the log location for Switch.  This value is read durring switch startup
        /// </summary>
        public string LogLocation { get { return GetConfigurationValue(LogLocationKey); } set { SetConfigurationValue(LogLocationKey, value); } }

        /// <summary>
        /// Get/Set the global trace switch for switch.  If this is true, trace and error verbosity of trace will be used by Switch.  This key is read during Switch staartup
        /// </summary>
        public bool Trace
        {
            get
            {
                bool result;
                if (bool.TryParse(GetConfigurationValue(TraceKey), out result))
                    return result;

                return false;
            }
            set { SetConfigurationValue(TraceKey, value.ToString()); }
        }

        public bool DefaultTraceListener
        {
            get
            {
                bool result;
                if (bool.TryParse(GetConfigurationValue(DefaultTraceListenerKey), out result))
                    return result;

                return false;
            }
            set { SetConfigurationValue(DefaultTraceListenerKey, value.ToString()); }
        }

        /// <summary>
        /// Compares the three settings by reading each key from both files. This overload leaves
        /// object.Equals and GetHashCode unchanged.
        /// </summary>
        public bool Equals(SwitchDiagnosticsSettings obj)
        {
            return (Trace == obj.Trace) && (LogLocation == obj.LogLocation) && (DefaultTraceListener == obj.DefaultTraceListener);
        }
    }

    public class ProxyDiagnosticSettings : SwitchDiagnosticsSettings
    {
        private const string CSLibTraceKey = "CSLib.Trace";
        private const string ProxyPerRequestKey = "CSLib.SetProxyPerRequest";
        private const string AllowOverrideKey = "CSLib.AllowOverride";
        private const string ProxyTypeKey = "CSLib.ProxyType";

        public ProxyDiagnosticSettings(string filePath)
            : base(filePath) {}


        public bool CSLibTrace
        {
            get
            {
                bool result;
                if (bool.TryParse(GetConfigurationValue(CSLibTraceKey), out result))
                    return result;

                return false;
            }
            set { SetConfigurationValue(CSLibTraceKey, value.ToString()); }
        }

        public bool CSLibProxyPerRequest
        {
            get
            {
                bool result;
                if (bool.TryParse(GetConfigurationValue(ProxyPerRequestKey), out result))
                    return result;

                return false;
            }
            set { SetConfigurationValue(ProxyPerRequestKey, value.ToString()); }
        }

        public bool CSLibAllowOverride
        {
            get
            {
                bool result;
                if (bool.TryParse(GetConfigurationValue(AllowOverrideKey), out result))
                    return result;

                return false;
            }
            set { SetConfigurationValue(AllowOverrideKey, value.ToString()); }
        }

        public ProxyType CSLibProxyType
        {
            get
            {
                try
                {
                    // Parsing ignores case and also accepts numbers, so "systemwebproxy" and "1"
                    // both give SystemWebProxy. An empty or unknown value throws, and the getter
                    // falls back to DefaultWebProxy.
                    return (ProxyType)System.Enum.Parse(typeof(ProxyType), GetConfigurationValue(ProxyTypeKey), true);
                }
                catch
                {
                    return ProxyType.DefaultWebProxy;
                }
            }
            set { SetConfigurationValue(ProxyTypeKey, value.ToString()); }
        }

        public enum ProxyType
        {
            DefaultWebProxy,
            SystemWebProxy
        }
    }
}
