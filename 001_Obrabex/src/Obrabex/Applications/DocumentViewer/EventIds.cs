/*
 * Defines the numbered trace events of the document viewer, each tagged with a trace level, a
 * message format and the count of arguments that format expects. Ids are grouped by level in
 * blocks: information from 1000, warnings from 2000, errors from 5000 and verbose messages from
 * 9000. Members after each explicit value are numbered on by one. The digit ending each member
 * name matches the attribute's last argument, the number of placeholders in its message.
 */
namespace Obrabex.Applications.DocumentViewer
{
    #region File Imports ---------------------------------------------------------------------------

    using System.Diagnostics;
    using Obrabex.Common.Diagnostics;

    #endregion

    public enum EventIds
    {
        /// <summary>
        /// The explicit value starts the information block, so LoadingDocument1 becomes 1001,
        /// DeleteSecureFile1 1002 and SavingWorkerScript1 1003.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information,  "Application startup [mode={0} cmdline={1}]",   2)] AppStartup2 = 1000,
        [TraceEventFormat(TraceEventType.Information,  "Loading document [path={0}]",                  1)] LoadingDocument1,
        [TraceEventFormat(TraceEventType.Information,  "Deleting secure file [path={0}",               1)] DeleteSecureFile1,
        [TraceEventFormat(TraceEventType.Information,  "Saving worker script [path={0}",               1)] SavingWorkerScript1,

        /// <summary>
        /// Restarting at 2000 keeps warning ids apart from information ids as long as the
        /// information block stays under 1000 members.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning,      "Engine not supported [ext={0} engine={1}]",    2)] EngineNotSupported2 = 2000,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to delete secure file\r\n{0}",          1)] FailedToDeleteFile1,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to convert document [ext={0}]\r\n{1}",  2)] DocumentConvertFailed2,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to load image\r\n{0}",                  1)] FailedToLoadImage1,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to open link [uri={0}]\r\n{1}",         2)] FailedToLaunchUrl2,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to parse XPS fixed page\r\n{0}",        1)] FailedToParsePage1,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to inject CSS [name={0}]\r\n{1}",       2)] FailedToInjectCss2,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to inject CSS [name={0}]\r\n{1}",       2)] FailedToInjectScript2,
        [TraceEventFormat(TraceEventType.Warning,      "Failed to launch external borwser [url={0}]\r\n{1}", 2)] FailedToStartBrowser2,

        /// <summary>
        /// The error block starts at 5000, so FailedToLoadDocument1 is 5001 and
        /// HtmlDocumentNotLoaded0, which takes no arguments, is 5002.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error,        "Application startup failed\r\n{0}",            1)] StartupFailed1 = 5000,
        [TraceEventFormat(TraceEventType.Error,        "Failed to load secure document\r\n{0}",        1)] FailedToLoadDocument1,
        [TraceEventFormat(TraceEventType.Error,        "HTML Document not loaded",                     0)] HtmlDocumentNotLoaded0,

        /// <summary>
        /// The verbose block runs from 9000, so JSTraceEvent1 is 9003 and its one argument follows
        /// the 'JS: ' prefix.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose,      "Add mapping [ext={0} engine={1}]",             2)] AddMapping2 = 9000,
        [TraceEventFormat(TraceEventType.Verbose,      "Setting browser compatibility mode",           0)] SettingBrowserCompatibilityMode0,
        [TraceEventFormat(TraceEventType.Verbose,      "Opening switch container",                     0)] OpeningContainer0,
        [TraceEventFormat(TraceEventType.Verbose,      "JS: {0}",                                      1)] JSTraceEvent1,
        [TraceEventFormat(TraceEventType.Verbose,      "Failed to get UPN from tray\r\n{0}",           1)] FailedToGetUpn1,
        [TraceEventFormat(TraceEventType.Verbose,      "PDX Parser failed to find directory in container [path={0}]", 1)] PdxParseDirectoryNotFound1,
    }
}
