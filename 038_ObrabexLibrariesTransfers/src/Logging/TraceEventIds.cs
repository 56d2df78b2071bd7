/*
 * Enumerates trace event identifiers from 61001 to 61003, each tagged with a trace severity and a
 * message format with one placeholder.
 */
using Obrabex.Common.Diagnostics;

using System.Diagnostics;

namespace Obrabex.Libraries.Transfers.Logging
{
    public enum TraceEventIds
    {
        /// <summary>
        /// All three entries use Information severity, including the two failure messages.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[ConnectionFactory::Create] location= [{0}]", 1)]
        ConnectionFactoryCreate = 61001,

        [TraceEventFormat(TraceEventType.Information, "[FtpConnection::DoGetDirectories failed [{0}]", 1)]
        FtpConnectionDoGetDirectoriesFailed = 61002,

        [TraceEventFormat(TraceEventType.Information, "[MultipartConnection] Failed to upload part [{0}]", 1)]
        MultipartConnectionFailedToUploadPart = 61003
    }
}
