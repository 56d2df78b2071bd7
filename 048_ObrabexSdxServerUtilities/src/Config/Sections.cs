/*
 * Maps the server's configuration sections and elements onto System.Configuration classes. Each
 * property is bound to one attribute name, and where a default is declared it is converted from
 * its string form, such as "01:00:00" to one hour. Scheduled tasks form a keyed map that accepts
 * add, remove and clear entries, and a task keeps any attribute it does not know as a free
 * parameter. The second namespace holds the run-time counterparts: an action entry with its
 * delegate, and trace event codes whose attributes give each event's level, format and argument
 * count.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Transactions;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Server.Utilities.Config
{
    public class SchedulerSection : ConfigurationSectionWithGetSection<SchedulerSection>
    {
        /// <summary>
        /// The empty name together with IsDefaultCollection lets task entries sit directly inside
        /// the section, without a wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public SchedulerTaskCollection Tasks => (SchedulerTaskCollection)this[""];
    }

    /// <summary>
    /// Entries are added with a "task" element, and the map type also accepts remove and clear
    /// entries, all matched by each task's Name key.
    /// </summary>
    [ConfigurationCollection(typeof(SchedulerTask), AddItemName = "task", CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
    public class SchedulerTaskCollection : ConfigurationElementCollectionEx<SchedulerTaskCollection, SchedulerTask> { }

    /// <summary>A scheduled task; attributes other than the known ones become its Parameters.</summary>
    public class SchedulerTask : ConfigurationElement
    {
        /// <summary>
        /// Name is the collection key, so it is what remove entries match on.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true)]
        public string Name { get => (string)this["name"]; set => this["name"] = value; }
        [ConfigurationProperty("action")]
        public string Action { get => (string)this["action"]; set => this["action"] = value; }
        [ConfigurationProperty("type")]
        public string Type { get => (string)this["type"]; set => this["type"] = value; }
        /// <summary>
        /// A task counts as enabled unless the attribute says false.
        /// </summary>
        [ConfigurationProperty("enabled", DefaultValue = true)]
        public bool Enabled { get => (bool)this["enabled"]; set => this["enabled"] = value; }
        /// <summary>
        /// The default string is converted by the TimeSpan converter, so "01:00:00" means one hour
        /// and other values use the same hh:mm:ss form.
        /// </summary>
        [ConfigurationProperty("period", DefaultValue = "01:00:00")]
        public TimeSpan Period { get => (TimeSpan)this["period"]; set => this["period"] = value; }
        /// <summary>
        /// Unlike Period, this property declares no default value.
        /// </summary>
        [ConfigurationProperty("startDelay")]
        public TimeSpan? StartDelay { get => (TimeSpan?)this["startDelay"]; set => this["startDelay"] = value; }

        /// <summary>
        /// Filled only by the override below while the element is read; it is not itself a
        /// configuration property.
        /// </summary>
        public NameValueCollection Parameters { get; } = new NameValueCollection();

        /// <summary>
        /// Each unknown attribute is stored under its own name, and returning true marks it as
        /// handled, so the configuration system raises no error for it; for example a task element
        /// with retries="3" leaves Parameters["retries"] = "3".
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            Parameters[name] = value;
            return true;
        }
    }

    public class I18NElement : ConfigurationElement
    {
        /// <summary>
        /// Off unless the attribute is set to true.
        /// </summary>
        [ConfigurationProperty("enabled", DefaultValue = false)]
        public bool Enabled { get => (bool)this["enabled"]; set => this["enabled"] = value; }
        [ConfigurationProperty("directory")]
        public string Directory { get => (string)this["directory"]; set => this["directory"] = value; }
        /// <summary>
        /// Held as one unparsed string.
        /// </summary>
        [ConfigurationProperty("uiCultures")]
        public string UICultures { get => (string)this["uiCultures"]; set => this["uiCultures"] = value; }
    }

    public class StatePersistenceElement : ConfigurationElement
    {
        /// <summary>
        /// Both properties default to an empty string rather than to null.
        /// </summary>
        [ConfigurationProperty("directory", DefaultValue = "")]
        public string Directory { get => (string)this["directory"]; set => this["directory"] = value; }
        [ConfigurationProperty("namePrefix", DefaultValue = "")]
        public string NamePrefix { get => (string)this["namePrefix"]; set => this["namePrefix"] = value; }
    }

    public class ErrorMailerSection : ConfigurationSectionWithGetSection<ErrorMailerSection>
    {
        [ConfigurationProperty("to")]
        public string To { get => (string)this["to"]; set => this["to"] = value; }
        [ConfigurationProperty("from")]
        public string From { get => (string)this["from"]; set => this["from"] = value; }
        [ConfigurationProperty("subject")]
        public string Subject { get => (string)this["subject"]; set => this["subject"] = value; }
        [ConfigurationProperty("body")]
        public string Body { get => (string)this["body"]; set => this["body"] = value; }
        /// <summary>
        /// The pattern and notPattern values are plain strings; nothing here compiles or checks
        /// them.
        /// </summary>
        [ConfigurationProperty("pattern")]
        public string Pattern { get => (string)this["pattern"]; set => this["pattern"] = value; }
        [ConfigurationProperty("notPattern")]
        public string NotPattern { get => (string)this["notPattern"]; set => this["notPattern"] = value; }
        [ConfigurationProperty("pickupDirectory")]
        public string PickupDirectory { get => (string)this["pickupDirectory"]; set => this["pickupDirectory"] = value; }
        [ConfigurationProperty("isDetailed", DefaultValue = false)]
        public bool IsDetailed { get => (bool)this["isDetailed"]; set => this["isDetailed"] = value; }
    }

    public class IsolationConfigSection : ConfigurationSectionWithGetSection<IsolationConfigSection>
    {
        /// <summary>
        /// Each of the three levels is a System.Transactions IsolationLevel, with defaults
        /// ReadCommitted, RepeatableRead and Serializable.
        /// </summary>
        [ConfigurationProperty("low", DefaultValue = IsolationLevel.ReadCommitted)]
        public IsolationLevel Low { get => (IsolationLevel)this["low"]; set => this["low"] = value; }
        [ConfigurationProperty("normal", DefaultValue = IsolationLevel.RepeatableRead)]
        public IsolationLevel Normal { get => (IsolationLevel)this["normal"]; set => this["normal"] = value; }
        [ConfigurationProperty("high", DefaultValue = IsolationLevel.Serializable)]
        public IsolationLevel High { get => (IsolationLevel)this["high"]; set => this["high"] = value; }
        /// <summary>
        /// "00:01:00" is one minute.
        /// </summary>
        [ConfigurationProperty("timeout", DefaultValue = "00:01:00")]
        public TimeSpan Timeout { get => (TimeSpan)this["timeout"]; set => this["timeout"] = value; }
        /// <summary>
        /// Selects one of the TransactionIsolation values, which is Normal unless set.
        /// </summary>
        [ConfigurationProperty("default", DefaultValue = TransactionIsolation.Normal)]
        public TransactionIsolation Default { get => (TransactionIsolation)this["default"]; set => this["default"] = value; }

        /// <summary>
        /// Builds a new IsolationConfig on every read by copying the current values, so changing
        /// the result does not change the section.
        /// </summary>
        public IsolationConfig Config => new IsolationConfig { Low = Low, Normal = Normal, High = High, Timeout = Timeout, Default = Default };
    }

    public class AntivirusScannerElement : ConfigurationElement
    {
        [ConfigurationProperty("enabled", DefaultValue = false)]
        public bool Enabled { get => (bool)this["enabled"]; set => this["enabled"] = value; }
        [ConfigurationProperty("commandLine")]
        public string CommandLine { get => (string)this["commandLine"]; set => this["commandLine"] = value; }
        /// <summary>
        /// "00:05:00" is five minutes.
        /// </summary>
        [ConfigurationProperty("timeout", DefaultValue = "00:05:00")]
        public TimeSpan Timeout { get => (TimeSpan)this["timeout"]; set => this["timeout"] = value; }
        /// <summary>
        /// Held as one string; its format is not checked when the configuration is loaded.
        /// </summary>
        [ConfigurationProperty("successCodes")]
        public string SuccessCodes { get => (string)this["successCodes"]; set => this["successCodes"] = value; }
        [ConfigurationProperty("copyToDirectory")]
        public string CopyToDirectory { get => (string)this["copyToDirectory"]; set => this["copyToDirectory"] = value; }
        /// <summary>
        /// Defaults to long.MaxValue, the largest value this property can hold.
        /// </summary>
        [ConfigurationProperty("maxScanSize", DefaultValue = long.MaxValue)]
        public long MaxScanSize { get => (long)this["maxScanSize"]; set => this["maxScanSize"] = value; }
        [ConfigurationProperty("asciiFilenames", DefaultValue = false)]
        public bool AsciiFilenames { get => (bool)this["asciiFilenames"]; set => this["asciiFilenames"] = value; }
        [ConfigurationProperty("debugFilenamePattern")]
        public string DebugFilenamePattern { get => (string)this["debugFilenamePattern"]; set => this["debugFilenamePattern"] = value; }
        /// <summary>
        /// The three extension lists and the four output patterns are raw strings, so none of their
        /// formats is checked at load time.
        /// </summary>
        [ConfigurationProperty("forbiddenExtensions")]
        public string ForbiddenExtensions { get => (string)this["forbiddenExtensions"]; set => this["forbiddenExtensions"] = value; }
        [ConfigurationProperty("permittedExtensions")]
        public string PermittedExtensions { get => (string)this["permittedExtensions"]; set => this["permittedExtensions"] = value; }
        [ConfigurationProperty("noScanExtensions")]
        public string NoScanExtensions { get => (string)this["noScanExtensions"]; set => this["noScanExtensions"] = value; }
        [ConfigurationProperty("outSuccessPattern")]
        public string OutSuccessPattern { get => (string)this["outSuccessPattern"]; set => this["outSuccessPattern"] = value; }
        [ConfigurationProperty("outFailurePattern")]
        public string OutFailurePattern { get => (string)this["outFailurePattern"]; set => this["outFailurePattern"] = value; }
        [ConfigurationProperty("errorSuccessPattern")]
        public string ErrorSuccessPattern { get => (string)this["errorSuccessPattern"]; set => this["errorSuccessPattern"] = value; }
        [ConfigurationProperty("errorFailurePattern")]
        public string ErrorFailurePattern { get => (string)this["errorFailurePattern"]; set => this["errorFailurePattern"] = value; }
    }
}

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Pairs an action id and its help text with the delegate to call, which receives a trace
    /// context and a WaitHandle and returns an object.
    /// </summary>
    public class ScheduleActionInfo
    {
        public ScheduleActionInfo(string id, string help, Func<ITaskTraceContext, System.Threading.WaitHandle, object> action)
        {
            Id = id;
            Help = help;
            Action = action;
        }

        public string Id { get; }
        public string Help { get; }
        public Func<ITaskTraceContext, System.Threading.WaitHandle, object> Action { get; }
    }

    /// <summary>
    /// Event ids 30700 to 30713; names that end in a digit carry the argument count that their
    /// attribute also declares, as with TaskFailed2 and its count of 2.
    /// </summary>
    public enum SchedulerEventCode
    {
        [TraceEventFormat(TraceEventType.Information, "[{0}] Task succeeded: {1}", 2)]
        TaskSucceeded2 = 30700,
        /// <summary>
        /// {0} and {1} take the two arguments; for example "T" and "x" give "[T] Task failed: x".
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "[{0}] Task failed: {1}", 2)]
        TaskFailed2 = 30701,
        [TraceEventFormat(TraceEventType.Information, "[{0}] {1}", 2)]
        TaskProgressInfo2 = 30702,
        [TraceEventFormat(TraceEventType.Warning, "[{0}] {1}", 2)]
        TaskProgressWarning2 = 30703,
        [TraceEventFormat(TraceEventType.Error, "[{0}] {1}", 2)]
        TaskProgressError2 = 30704,
        [TraceEventFormat(TraceEventType.Verbose, "[{0}] {1}", 2)]
        TaskProgressVerbose2 = 30705,
        /// <summary>
        /// The four Stage codes each take one argument, written as it is, at four different levels.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "{0}", 1)]
        StageAudit = 30710,
        [TraceEventFormat(TraceEventType.Verbose, "{0}", 1)]
        StageContent = 30711,
        [TraceEventFormat(TraceEventType.Error, "{0}", 1)]
        StageError = 30712,
        [TraceEventFormat(TraceEventType.Warning, "{0}", 1)]
        StageWarning = 30713,
    }

    /// <summary>
    /// The database events follow the same scheme: one argument each, at Verbose level for Sql1 and
    /// at Error level for SqlError1.
    /// </summary>
    public enum DbTraceEvents
    {
        [TraceEventFormat(TraceEventType.Verbose, "{0}", 1)]
        Sql1 = 30800,
        [TraceEventFormat(TraceEventType.Error, "{0}", 1)]
        SqlError1 = 30801,
    }
}
