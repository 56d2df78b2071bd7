/*
 * Defines the trace events used by the connection library, numbered from 8000 upward. Each
 * member's TraceEventFormat attribute gives a severity, a composite format string and a number. In
 * every entry here, that number equals the count of placeholders in the string. Callers such as
 * OpinionServiceConnector pass matching arguments to ITraceSource.Trace. Ingestion and execution
 * events come first, then events for the RBP client and for opinions.
 */
using System.Diagnostics;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.ServiceConnections.Logging
{
    /// <summary>
    /// Only the first and last members have explicit values; the rest count up by one from 8000.
    /// Inserting a member in the middle shifts every later ID. It also gives the member just before
    /// TpPolicyTimoutNotFound the value 8033, which collides with it.
    /// </summary>
    public enum ConnectionEventIds
    {
        // Ingestion
        #region [Ingestion]

        [TraceEventFormat(TraceEventType.Information, "Starting ingestion request", 0)]
        IngestionRequestStart = 8000,

        [TraceEventFormat(TraceEventType.Information, "Starting multiple ingestion requests", 0)]
        IngestionRequestStartMultiple,

        [TraceEventFormat(TraceEventType.Verbose, "Converting ingestion request", 0)]
        IngestionConvertingRequest,

        [TraceEventFormat(TraceEventType.Verbose, "Converting ingestion requests", 0)]
        IngestionConvertingRequests,

        [TraceEventFormat(TraceEventType.Information, "Executing ingestion request", 0)]
        IngestionExecutingRequest,

        /// <summary>
        /// The single argument fills {0} with the number of mail items inserted.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingestion request inserted [{0}] mail items", 1)]
        IngestionSuccess,

        [TraceEventFormat(TraceEventType.Error, "RbpException occurred during execution of ingestion request with message [{0}]", 1)]
        IngestionRbpException,

        [TraceEventFormat(TraceEventType.Information, "Ingestion state acquired successfully", 0)]
        IngestionAcquireStateSuccess,

        [TraceEventFormat(TraceEventType.Information, "Exception occurred on attempt to acquire ingestion state with message [{0}]", 1)]
        IngestionAcquireStateException,

        [TraceEventFormat(TraceEventType.Information, "Starting acquire ingestion state request", 0)]
        IngestionAcquireStateRequestStart,

        [TraceEventFormat(TraceEventType.Information, "Executing acquire ingestion state request", 0)]
        IngestionExecutingAcquireStateRequest,

        [TraceEventFormat(TraceEventType.Information, "Executing update ingestion state request", 0)]
        IngestionExecutingStateStateRequest,

        [TraceEventFormat(TraceEventType.Information, "Starting update ingestion state request", 0)]
        IngestionUpdateStateStart,

        [TraceEventFormat(TraceEventType.Error, "Exception occurred during execution of ingestion request with message {0}", 1)]
        IngestionException,

        [TraceEventFormat(TraceEventType.Information, "The execution of request has finished successfully", 0)]
        ExecutionSuccess,

        [TraceEventFormat(TraceEventType.Information, "The execution of request has been cancelled", 0)]
        ExecutionCancelled,

        [TraceEventFormat(TraceEventType.Error, "Exception occurred during execution of request with message [{0}]", 1)]
        ExecutionException,
        #endregion

        // RBP server connections
        #region [RBP Server Connections]

        [TraceEventFormat(TraceEventType.Information, "Attempting to create rbp client", 0)]
        CreateRbpClient,

        [TraceEventFormat(TraceEventType.Error, "Failed to create an rbp client. Exception message [{0}]", 1)]
        CreateRbpClientException,

        /// <summary>
        /// Counting up from 8000, this member's value is 8019.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Starting opinion request", 0)]
        OpinionRequestStart,

        [TraceEventFormat(TraceEventType.Information, "Starting multiple opinion requests", 0)]
        OpinionRequestStartMultiple,

        [TraceEventFormat(TraceEventType.Verbose, "Converting opinion request", 0)]
        OpinionConvertingRequest,

        [TraceEventFormat(TraceEventType.Verbose, "Converting opinion requests", 0)]
        OpinionConvertingRequests,

        [TraceEventFormat(TraceEventType.Information, "Executing opinion request", 0)]
        OpinionExecutingRequest,

        /// <summary>
        /// Takes three arguments in this order: server base address, sender and opinion context ID.
        /// OpinionServiceConnector supplies them as rbpClient.BaseAddress, Request.Sender and
        /// Request.OpinionContextId.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Calling GetOpinion RBPServer [{0}] as user [{1}] with OpinionContextId [{2}]", 3)]
        GetOpinionRequest,

        [TraceEventFormat(TraceEventType.Verbose, "Sending PutMessage", 0)]
        IngestionSendingPutMessage,

        [TraceEventFormat(TraceEventType.Error, "Error while sending request. Exception message [{0}]", 1)]
        GenericRequestError,

        /// <summary>
        /// The four cache events pair the standard and audit clients, each with a reuse variant and
        /// a create variant.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Using cached standard rbp client", 0)]
        CreateNewRbpClientShouldNotCreate,

        [TraceEventFormat(TraceEventType.Information, "Using cached audit rbp client", 0)]
        CreateNewRbpAuditClientShouldNotCreate,

        [TraceEventFormat(TraceEventType.Information, "Creating standard rbp client", 0)]
        CreateNewRbpClientShouldCreate,

        [TraceEventFormat(TraceEventType.Information, "Creating audit rbp client", 0)]
        CreateNewRbpAuditClientShouldCreate,

        [TraceEventFormat(TraceEventType.Warning, "The recipient [{0}] did not have a SMTP address", 1)]
        OpinionRecipientNoSmtp,

        [TraceEventFormat(TraceEventType.Warning, "Received null Rbp token, clearing token cache.", 0)]
        ReceivedNullRbpToken,

        /// <summary>
        /// The explicit 8033 equals this member's implicit position in the sequence. The
        /// three-second default appears only in the message text; the enum holds no timeout value.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Unable to find tp policy for timeout. using default of 3 seconds", 0)]
        TpPolicyTimoutNotFound = 8033,
        #endregion
    }
}
