namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    using Obrabex.Common.Diagnostics;
    using System.Diagnostics;

    /// <summary>
    /// Provides debug trace event ids for the addin.
    /// </summary>
    /// <remarks>
    /// Use a number range when adding new events to a category so that resolution of codes and event tracing can be more easily understood.
    /// Events must conform to: XXYY, where XX=Category YY=EventId, for example 1000 + 01 = 1001.
    /// Nothing should reference an event id directly, all should use the enum and its type.
    /// The code '0000' is reserved for debug tracing. An XX of zero is also reserved.
    /// </remarks>
    public enum AddinEventIds
    {
        // Startup events.

        /// <summary>
        /// Trace when the addin is starting up i.e. adding startup phases (should appear before <see cref="AddinStartupComplete5"/>)
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin startup event", 0)]
        AddinStartup = 1000,

        /// <summary>
        /// Trace when the addin has started up (must appear after <see cref="AddinStartup"/>).
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin startup complete - Switch Version [{0}] - Outlook Version [{1}] - Windows Version [{2}] - Outlook 64Bit [{3}] - Windows 64Bit [{4}] - Windows Build [{5}] - WebView2 Version [{6}]", 7)]
        AddinStartupComplete5,

        /// <summary>
        /// An event to trace a background task being completed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin background startup complete - Elapsed [{0}]", 1)]
        AddinBackgroundStartupComplete1,

        /// <summary>
        /// An event to trace the authentication of a user being completed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin authentication complete - Elapsed [{0}]", 1)]
        AddinBackgroundAuthenticationComplete1,

        /// <summary>
        /// Trace when the addin is stopping.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin stopping", 0)]
        AddinStopping,

        /// <summary>
        /// Trace when the addin has stopped.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin stopped", 0)]
        AddinStopped,

        // General events

        /// <summary>
        /// An event to trace the creation of the item wrapper
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Item Wrapper Created [{0}] sent is [{1}]", 2)]
        SdxWrapperItemCreated2 = 2000,

        /// <summary>
        /// An event to trace the item is delivering in full operational mode.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin mode is Full", 0)]
        FullOperationalMode = 2001,

        /// <summary>
        /// An event to trace the item is delivering as a gateway message.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin mode is Gateway - ForceGatewayMode - [{0}] - MinimumSizeKb [{1}]", 2)]
        GatewayOperationalMode = 2002,

        /// <summary>
        /// An event to trace the item is sending
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Item Sending", 0)]
        SdxWrapperItemSendingFullOperationalMode = 2003,

        /// <summary>
        /// An event to trace the item is sending
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Item Sending", 0)]
        SdxWrapperItemSendingGatewayOperationalMode = 2004,

        /// <summary>
        /// Trace an event when the item has been saved for send.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Item Saving for Send - Elapsed [{0}]", 1)]
        SdxWrapperItemSendingSave = 2005,

        /// <summary>
        /// An event to trace when the item sending is disabled (such as a second item tag)
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Skipping as Switch is disabled for this message", 0)]
        SdxWrapperItemDisabled = 2006,

        /// <summary>
        /// An event to trace the state of a reply.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Outlook Item IsReply [{0}]", 1)]
        SdxWrapperItemReplying1 = 2007,

        /// <summary>
        /// An event to trace the state of a forward.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Outlook Item Forwarding", 1)]
        SdxWrapperItemForwarding = 2008,

        /// <summary>
        /// An event to trace the code for with the Plain Text media id
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Sending Item PlainText MediaUpload is: [{0}]", 1)]
        SdxWrapperItemSendingPlainText1 = 2009,

        /// <summary>
        /// Trace the start of a package creation operation.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Starting package creation", 0)]
        StartingCreation0 = 2010,

        /// <summary>
        /// The calculation results from a size calculation for Full mode or a security setting to enforce Gateway mode.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Message Size [Message={0}] [LFTAttachments={1}] [Total={2}] MinimumSizeKb [{3}] ExchangeLimit [{4}] ForceGatewayMode [{5}]", 6)]
        GatewayModeMinimumSizeKbCalculation6 = 2011,

        /// <summary>
        /// Trace that encrypted sending has completed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Item Processed and Completed, Cancelled=[{0}], Elapsed=[{1}]", 2)]
        SdxWrapperItemEncryptedSendingComplete = 2012,

        /// <summary>
        /// Trace that large file sending has completed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "LFT Message Processed and Completed with SendingFrom [{0}]", 1)]
        LftMessageSendingComplete1 = 2013,

        /// <summary>
        /// An event to trace when previewing a message.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Previewing the Switch message.", 0)]
        PreviewingSwitchMessage = 2014,

        /// <summary>
        /// An event to trace when previewing a large file transfer message.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Previewing the Lft Switch message.", 0)]
        PreviewingLftSwitchMessage = 2015,

        /// <summary>
        /// An event to trace when an access request id is approved.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Approve access request id={0}", 1)]
        ApproveRequest1 = 2016,

        /// <summary>
        /// An event to trace when an access request id is denied.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Deny access request id={0}", 1)]
        DenyRequest1 = 2017,

        /// <summary>
        /// An event to trace the creation of the Appointment item wrapper
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Appointment Item Wrapper Created [{0}]", 1)]
        SdxAppointmentWrapperItemCreated = 2018,

        // Error events.

        /// <summary>
        /// An event to trace an unhandled error within the application.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Code 10: An unhandled error occurred [{0}] stacktrace is: [{1}]", 2)]
        UnhandledError2 = 3000,

        /// <summary>
        /// An event to trace an unhandled thread error within the application.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Code 10: An unhandled thread error occurred [{0}] stacktrace is: [{1}]", 2)]
        UnhandledThreadError2 = 3001,

        /// <summary>
        /// An error occurred in full operational mode.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "An error occurred sending in full mode\r\n[{0}]", 1)]
        FullOperationalModeSendingError1 = 3002,

        /// <summary>
        /// An error occurred during gateway operational mode.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "An error occurred sending in gateway mode\r\n[{0}]", 1)]
        GatewayOperationalModeSendingError1 = 3003,

        /// <summary>
        /// An error occured with RBP Request.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "An error occurred with RBP Request\r\n[{0}]", 1)]
        RbpRequestError1 = 3004,

        /// <summary>
        /// An error occurred while accessing sent packages.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "An error occurred while accessing Sent Packages\r\n[{0}]", 1)]
        SentPackagesError = 3005,

        // Warning events.

        /// <summary>
        /// Warning to log when we fail to unregister the event handlers for the explorer
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to unregister events from explorer\r\n[{0}]", 1)]
        FailedToUnregisterEvents1 = 3006,

        /// <summary>
        /// Warning to log when we failed to dispose the explorer wrapper class
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to dispose explorer wrapper\r\n[{0}]", 1)]
        FailedToDisposeWrapper1 = 3007,

        /// <summary>
        /// A warning to trace when we failed to replace Lft on send for a plain text file package.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to replace LFT file on send plain [{0}]\r\n[{1}]", 2)]
        FailedToReplaceLftOnSend2 = 3008,

        /// <summary>
        /// A warning to trace when the control is disposed on invoke.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Error on invoke, control is disposed [{0}]", 1)]
        ControlIsDisposedOnInvoke = 3009,

        /// <summary>
        /// A warning to trace when the control is disposed on invoke exception.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Error on invoke, control is disposed exception [{0}]", 1)]
        ControlIsDisposedOnInvokeException = 3010,

        /// <summary>
        /// A warning to trace when the preview control is unable to update its view.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to update the preview view with error [{0}]", 1)]
        PreviewingFailed = 3011,

        /// <summary>
        /// An error to log that previewing the switch message failed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "An error occurred previewing the Switch message: Error: [{0}] Inner : [{1}]", 2)]
        PreviewingSwitchMessageError2 = 3012,

        /// <summary>
        /// An error to log that secure replying to the switch message failed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "An error occurred secure replying to the Switch message: Error: [{0}] StackTrace : [{1}]", 2)]
        SecureReplySwitchMessageError2 = 3013,

        /// <summary>
        /// An error to log that secure forwarding to the switch message failed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "An error occurred secure forwarding the Switch message: Error: [{0}] StackTrace : [{1}]", 2)]
        SecureForwardSwitchMessageError2 = 3014,

        /// <summary>
        /// An event to trace the MAPIInitialize failure.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "MAPIInitialize Failed with errorCode:0x{0:X}", 1)]
        MAPIInitializeFail = 3015,

        /// <summary>
        /// Task execution failed
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Large File Task failed [{0}] stacktrace is: [{1}]", 2)]
        LargeFileTaskFailed2 = 3016,

        /// <summary>
        /// An event to trace the unhandled Addin Express error event.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Regions Unhandled Error [{0}]", 1)]
        AddinExpressUnhandledError1 = 3017,

        /// <summary>
        /// An event to trace when the Preview plugin fails to configure its view control.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to create the Outlook preview model [{0}]", 1)]
        OutlookPreviewModelCreationFailed1 = 3018,

        // Start of 4000 range

        /// <summary>
        /// A generic warning event that shouldn't be used - make a new event instead and keep track of its usage.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "[{0}]\r\n[{1}]", 2)]
        GenericWarning2 = 4000,

        /// <summary>
        /// Warning to log when expanding the recipients generically fails.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to expand recipients with message [{0}]", 1)]
        FailedToExpandRecipientsGeneric = 4001,

        /// <summary>
        /// Warning to log when we failed to set the category for the item
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to set the Category of the item [{0}]", 1)]
        FailedToSetCategory1 = 4002,

        /// <summary>
        /// Warning to log when expanding a recipient fails, including message and stacktrace.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to expand recipient with message [{0}] : [{1}]", 2)]
        FailedToExpandRecipient2 = 4003,

        /// <summary>
        /// Warning to log when the expand recipients process is aborted due to a timeout.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Expand recipient Thread aborted", 0)]
        FailedToExpandRecipientAborted = 4004,

        /// <summary>
        /// Warning to log when we failed to get the collection from the taskmanager.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed getting tasks from tray\r\n[{0}]", 1)]
        FailedToGetTasks1 = 4005,

        /// <summary>
        /// An event to trace when we fail to delete temporary files.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to delete temporary folder [path={0}]\r\n[{1}]", 2)]
        FailedToDeleteTemp2 = 4006,

        /// <summary>
        /// A warning to trace a failure to set inline image properties.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to set inline image property flags [attachment={0}]\r\n[{1}]", 2)]
        FailedSettingInlineImageProperty2 = 4007,

        /// <summary>
        /// A warning to trace a failure to connect to RBP
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to call RBP on Send [{0}]", 1)]
        RbpCallOnSendFailed1 = 4008,

        /// <summary>
        /// Warning to log when the switch request to RBP timed out.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Timeout occurred to RBP on Send", 0)]
        RbpCallOnSendTimeOut0 = 4009,

        /// <summary>
        /// A warning saying there is a download url failure.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to obtain DownloadUrl for [{0}] with error [{1}]", 2)]
        LftDownloadUrlFail2 = 4010,

        // Start of 5000 range

        /// <summary>
        ///     A verbose event to trace when we perform the switch id check
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Performing SwitchId Check Sender is [{0}]: and Switch user is: [{1}]", 2)]
        PerformingSwitchIdCheck2 = 5000,

        /// <summary>
        ///     A generic debug event where nothing specific has been traced.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "[{0}]", 1)]
        GenericVerbose1 = 5001,

        /// <summary>
        ///     A generic debug event where nothing specific has been traced.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "{0}", 1)]
        GenericInformation1 = 5002,

        /// <summary>
        ///     A verbose event to trace when we perform the switch id check
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "SwitchId passed", 0)]
        SwitchIdCheckPassed = 5003,

        /// <summary>
        ///     A verbose event to trace the fact the switch id check is globally disabled.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "SwitchId check is disabled", 0)]
        SwitchIdCheckDisabled = 5004,

        /// <summary>
        /// A verbose event to trace inspectors being launched
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "New Inspector", 0)]
        OnNewInspector = 5005,

        /// <summary>
        /// An event to trace initializing the container
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Initializing container [path={0}]", 1)]
        InitializingContainer1 = 5006,

        /// <summary>
        /// An event to trace completion of container initialization
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Initializing container complete", 1)]
        InitializingContainerComplete = 5007,

        /// <summary>
        /// An event to trace mapi to mime stm with the type of connection used.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "MapiToMimStm Start ConnectionMode:[{0}]", 1)]
        MapiToMimeStmStart1 = 5008,

        /// <summary>
        /// An event to trace mapi customised scheduled time based
        /// stream write.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "MapiToMimStm Write Start", 0)]
        MapiToMimeWriteStmStart = 5009,

        /// <summary>
        /// An event to trace succesfully completing mapi to mime stm.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "MapiToMimStm Complete", 0)]
        MapiToMimeStmComplete = 5010,

        /// <summary>
        /// An event to trace a failure of mapi to mime stm.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "MapiToMimStm Failed. Result Code=[{0}] Message=[{1}]", 2)]
        MapiToMimeStmFailed = 5011,

        /// <summary>
        /// A verbose event to time various operations
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "TimedEvent {0} took [{1}]", 2)]
        TimedEvent2 = 5012,

        /// <summary>
        /// Component releasing verbose event.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Item {0} releasing, count = [{1}]", 2)]
        ComItemReleasing2 = 5013,

        /// <summary>
        /// Categories disabled verbose event.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Categories disabled", 0)]
        CategoriesDisabled = 5014,

        /// <summary>
        /// Categories disabled verbose event.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Categories disabled for label [{0}]", 1)]
        CategoriesDisabledForLabel = 5015,

        /// <summary>
        /// Sent item in Outbox informational event.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Item in Outbox - ignoring", 0)]
        ItemInOutbox = 5016,

        /// <summary>
        /// Dem text suspected to be altered during a legit forward.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "DemText possibly altered by forward, not decrypting", 0)]
        DemTextDetectionAltered = 5017,

        /// <summary>
        /// Explorer closing kick off event.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Explorer closing [{0}]", 1)]
        ExplorerClosing1 = 5018,

        /// <summary>
        /// An event to trace the expansion of recipients with distribution lists
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Expanding Recipients with Distribution lists [{0}] took [{1}] with a status of [{2}] and found [{3}] flattened recipients", 4)]
        ExpandingRecipients4 = 5019,

        /// <summary>
        /// A warning that sending ingested mail failed and the items are resent individually.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to send ingested mail. Resending {0} individually.", 1)]
        FailedOnSend = 5020,

        /// <summary>
        /// Logging a failure to send an individual ingested mail item
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to send individual ingested mail with mail id {0} with reason {1}", 2)]
        FailedOnSendIndividual = 5021,

        /// <summary>
        /// Information event for mail items read count.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Finished reading {0} mail items for Ingestion", 1)]
        AfterIngestionRead = 5022,

        /// <summary>
        /// Information event for mail being sent (prior to send).
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Sending mail items for Ingestion", 0)]
        PriorToIngestionSend = 5023,

        /// <summary>
        /// Information event for mail send post send.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Finished sending {0} mail items for Ingestion", 1)]
        AfterIngestionSend = 5024,

        /// <summary>
        /// Information event for mail items read query.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Start ingesting for mail items at with query {0}", 1)]
        IngestingForMailOnDay = 5025,

        /// <summary>
        /// Information event for ingestion process start
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingestion processing started", 0)]
        IngestingProcessStart = 5026,

        /// <summary>
        /// Error event holing an unexpected ingestion error.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Unexpected ingestion error: {0}", 1)]
        UnexpectedIngestionError = 5027,

        /// <summary>
        /// Information event for reseting ingestion dates
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Reset dates", 0)]
        IngestionResetDates = 5028,

        /// <summary>
        /// Information event indicating there are not ingestion dates
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "No Ingestion dates were found", 0)]
        NoIngestionDates = 5029,

        /// <summary>
        /// Information event for viewing the ingestion dates
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "{0} Ingestion dates were found", 1)]
        IngestionDatesFound = 5030,

        /// <summary>
        /// Information event for the current ingestion status and if logged in
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "While ingesting with status: [{0}] and LoggedIn [{1}]", 2)]
        WhileIngesting = 5031,

        /// <summary>
        /// An informational event to trace calling RBP on send.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Call RBP on Send [{0}]", 1)]
        RbpCallOnSend1 = 5032,

        /// <summary>
        /// A warning event indicating a mail item silently failed to ingest
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Error when processing mail item for with timestamp [{0}]", 1)]
        MailProcessError = 5033,

        /// <summary>
        /// An event to trace that ingestion has been paused by the server
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingest paused. Server response: [{0}]", 1)]
        IngestionPaused = 5034,

        /// <summary>
        /// A verbose event to trace failed on deleting an offline cached task
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to delete task cache item [{0}] [{1}]", 2)]
        FailedToDeleteTaskCacheItem = 5035,

        /// <summary>
        /// A verbose event to trace failure to write offline task state to cache.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to write task cache item [{0}] [{1}]", 2)]
        FailedToWriteTaskCacheItem = 5036,

        /// <summary>
        /// A verbose event to trace failure to read offline task state from cache.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to read task cache item [{0}] [{1}]", 2)]
        FailedToReadTaskCacheItem = 5037,

        /// <summary>
        /// The task has been pended as registering the package to RBP has failed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Register package task failed [mediaid={0}\r\n{1}", 2)]
        RegisterPackageTaskFailed = 5038,

        /// <summary>
        /// Start of configure services in registrar
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "ConfigureServices about to start", 0)]
        ConfigureServicesStarting = 5039,

        /// <summary>
        /// Adding a startup phase
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Adding startup phase [{0}]", 1)]
        StartupProcess = 5040,

        /// <summary>
        /// An event to trace calling RBPServer for GetOpinion.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Calling GetOpinion RBPServer [{0}] as user [{1}] with OpinionContextId [{2}]", 3)]
        GetOpinionRequest = 5041,

        /// <summary>
        /// An event to trace received response to Opinion request to assit with timing.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Received opinion Risk: [{0}] Tags: [{1}] OpinionId [{2}]:. Elapsed [{3}]", 4)]
        GetOpinionResponse = 5042,
            
        /// <summary>
        /// Error when exception occurred when searching for mail items
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Exception occurred when searching for mail items [{0}] ", 1)]
        MailFinderException = 5043,
            
        /// <summary>
        /// Error when analysis dialog gets closed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Start, "Analysis Dialog Closed Failed [{0}]", 1)]
        AnalysisDialogClosedFailed = 5044,
            
        /// <summary>
        /// Error when failed to close redemption session
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Redemption Session LogOff Failed [{0}]", 1)]
        RedemptionSessionLogOffFailed = 5045,
        
        /// <summary>
        /// An event to trace calling Dlp processing method.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Dlp Processing started", 0)]
        DlpProcessingStarted = 5046, 
        
        /// <summary>
        /// An event to trace calling Dlp processing method.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Dlp Processing finished. Elapsed [{0}]", 1)]
        DlpProcessingFinished = 5047,
        
        /// <summary>
        /// An event to trace calling resolve dem method.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "ResolveDem Method started.", 0)]
        ResolveDemMethodStarted = 5048,
        
        /// <summary>
        /// An event to trace calling resolve dem method.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "ResolveDem Method finished. Elapsed [{0}]", 1)]
        ResolveDemMethodFinished = 5049,
        
        /// <summary>
        /// An event to trace Opinion request method.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "PerformOpinionRequest Method started.", 0)]
        PerformOpinionRequestStarted = 5050,
        
        /// <summary>
        /// An event to trace Opinion request method.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "PerformOpinionRequest Method finished. Elapsed [{0}]", 1)]
        PerformOpinionRequestFinished = 5051,
        
        /// <summary>
        /// An event to trace successful dll loading
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "[{0}] loaded", 1)]
        DllLoadingCompleted = 5052,
        
        /// <summary>
        /// An event to trace when a switch dll app domain gets unloaded
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "[{0}] domain unloaded", 1)]
        DllDomainUnloadingCompleted = 5053,
        
        /// <summary>
        /// An event to trace the start of caching a file to file.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Saving attachment to cache file:[{0}] attempt:[{1}]", 2)]
        SavingFileToCache2 = 5054,
        
        /// <summary>
        /// An event to trace the completion of caching a file to file.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Attachment saved to cache file:[{0}] elapsed:[{1}]", 2)]
        SavedFileToCache2 = 5055,
        
        /// <summary>
        /// An event to warn that caching a file failed.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "SaveAsFile failed path:[{0}] attempt:[{1}] exception:[{2}]", 3)]
        SaveFileToCacheFailed = 5056,
        
        /// <summary>
        /// An event to log an exception whilst showing a control
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Control library Exception [{0}] Source [{1}]", 2)]
        ControlException = 5057,
        
        /// <summary>
        /// An event to log a message whilst showing a control
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Control library Message [{0}] Source [{1}]", 2)]
        ControlMessage = 5058,
        
        /// <summary>
        /// An event to log dem engine load failed due to no file name 
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Attempt to preload a dem engine without a filename", 0)]
        EngineLoadFailed = 5059,
        
        /// <summary>
        /// An event that marks the beginning of the Initialise method in the Outlook Dem Plugin
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Initialising dem engine for file [{0}]", 1)]
        InitialiseEngine = 5060,
        
        /// <summary>
        /// An event that marks that initialising the dlp engines failed
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "The init of InitDlpEngines failed for file [{0}] after [{1}] ms [{2}]", 3)]
        InitDlpEnginesFail = 5061,
        
        /// <summary>
        /// An event that marks the waiting for the task was a success
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "The init of InitDlpEngines succeeded for file [{0}] after [{1}] ms", 2)]
        InitDlpEnginesSuccess = 5062,
        
        /// <summary>
        /// Ingestion paused due to status code
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Ingestion paused due to status code [{0}]", 1)]
        IngestPaused = 5063,

        /// <summary>
        /// Ingestion failed due to status code
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Ingestion failed due to status code [{0}]", 1)]
        IngestFailed = 5064,

        /// <summary>
        /// Skipping current mail due to missing required information
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Skipping mail with missing message id and conversation id", 0)]
        IngestMissingInformation = 5065,

        /// <summary>
        /// No sender for the SMTP address for Lft
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to obtain Sender SMTP Account for Lft", 0)]
        LftTaskSenderSmtpAccountNotConfigured = 5066,

        /// <summary>
        /// An event to trace the received response to Opinion request to assit with timing.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "GetOpinion response finished Risk:[{0}] Tags: [{1}] OpinionId: [{2}]", 3)]
        GetOpinionResponseFinished = 5067,

        /// <summary>
        /// An event to trace the received response was empty.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "GetOpinion response is empty", 0)]
        GetOpinionResponseIsEmpty = 5068,

        /// <summary>
        /// An event to trace sending bar visibility message.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Send bar visibility state message", 0)]
        SendBarVisibilityStateMessage = 5069,
        
        /// <summary>
        /// An event to trace the start of the RBP request.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Rbp request visibility started. Visibility [{0}]", 1)]
        RbpRequestVisibilityChangeStarted = 5070,
        
        /// <summary>
        /// An event to trace the end of the RBP request.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Rbp request visibility finished. Visibility [{0}]", 1)]
        RbpRequestVisibilityChangeFinished = 5071,
        
        /// <summary>
        /// An event to trace the starting of dispatcher invoke.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Rbp request visibility DispatcherInvoke begin. Visibility [{0}]", 1)]
        RbpRequestVisibilityChangeDispatcherInvokeBegin = 5072,
        
        /// <summary>
        /// An event to trace the end of dispatcher invoke.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Rbp request visibility DispatcherInvoke end. Visibility [{0}]", 1)]
        RbpRequestVisibilityChangeDispatcherInvokeEnd = 5073,

        /// <summary>
        /// Permanent decryption has failed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Permanent Decryption has failed. Exception - [{0}]", 1)]
        PermanentDecryptionFailed = 5074,
        
        /// <summary>
        /// An event for tracing permanent decryption starting
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Permanent Decryption Started. KeepEncrypted = [{0}]", 1)]
        PermanentDecryptionRunning = 5075,

        /// <summary>
        /// An event for tracing permanent decryption completing
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Permanent Decryption Finished- Elapsed [{0}]", 1)]
        PermanentDecryptionComplete = 5076,

        /// <summary>
        /// An event to trace the aip headers being decoded
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Aip headers [{0}]", 1)]
        AipHeaders = 5077,

        /// <summary>
        /// An event to trace the aip header not found result
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Aip headers not found", 0)]
        AipHeadersNotFound = 5078,

        /// <summary>
        /// An event to trace the references headers being decoded
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "References headers [{0}]", 1)]
        ReferencesHeaders = 5079,

        /// <summary>
        /// An event to trace the references header not found result
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "References headers not found", 0)]
        ReferencesHeadersNotFound = 5080,

        /// <summary>
        /// An event to trace the in replyto headers being decoded
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "InReplyTo headers [{0}]", 1)]
        InReplyToHeaders = 5081,

        /// <summary>
        /// An event to trace the in replyto header not found
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "InReplyTo headers not found", 0)]
        InReplyToHeadersNotFound = 5082,

        /// <summary>
        /// An event to log a security dialog open
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Security Dialog Open", 0)]
        LogSecurityDialog = 5083,
        
        /// <summary>
        /// An event to log a security dialog confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Security Dialog Confirmed", 0)]
        LogSecurityDialogConfirmed = 5084,
        
        /// <summary>
        /// An event to log a security dialog confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Security Dialog Confirmed. Selected: [{0}]", 1)]
        LogSecurityDropDownConfirmed = 5085,

        /// <summary>
        /// An event to log a dialog being confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Dialog Confirmed", 0)]
        LogDialogConfirmed = 5086,

        /// <summary>
        /// An event to log an error dialog being confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Error Dialog Confirmed", 0)]
        LogErrorDialog = 5087,

        /// <summary>
        /// An event to log a dialog being rejected
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Dialog Rejected", 0)]
        LogDialogRejected = 5088,

        /// <summary>
        /// An event to log a dlp error dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Dlp Error Dialog Open", 0)]
        LogDlpErrorDialog = 5089,

        /// <summary>
        /// An event to log a dlp information dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Dlp Information Dialog Open", 0)]
        LogDlpInformationDialog = 5090,

        /// <summary>
        /// An event to log a dlp information dialog being cancelled
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Dlp Information Dialog Cancelled", 0)]
        LogDlpInformationDialogCancelled = 5091,

        /// <summary>
        /// An event to log a general display dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "General Display Dialog Open", 0)]
        LogGeneralDisplayDialog = 5092,

        /// <summary>
        /// An event to log a general display error dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "General Display Error Dialog Open", 0)]
        LogGeneralDisplayErrorDialog = 5093,

        /// <summary>
        /// An event to log a mechanism being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Mechanism Dialog Open", 0)]
        LogMechanismDialog = 5094,

        /// <summary>
        /// An event to log a mechanism selection being confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Mechanism Dialog Accepted. Selected: [{0}]", 1)]
        LogMechanismDropDownConfirmed = 5095,

        /// <summary>
        /// An event to log a message restriction dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Message Restriction Dialog Open", 0)]
        LogMessageRestrictionDialog = 5096,

        /// <summary>
        /// An event to log a message restriction dialog being confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Message Restriction Dialog Accepted", 0)]
        LogMessageRestrictionDialogConfirmed = 5097,

        /// <summary>
        /// An event to log an message restriction dialog being opened for prevent
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Prevent Dialog Accepted. Message: [{0}]", 1)]
        LogPreventFailedDialogConfirmed = 5098,

        /// <summary>
        /// An event to log a question dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Question Dialog Open", 0)]
        LogQuestionDialog = 5099,

        /// <summary>
        /// An event to log a question dialog being confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Question Dialog Accepted", 0)]
        LogQuestionDialogConfirmed = 5100,

        /// <summary>
        /// An event to log an rbp connection warning dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Rbp Connection Warning Dialog Open", 0)]
        LogRbpConnectionWarningDialog = 5101,

        /// <summary>
        /// An event to log a send validation dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Send Validation Dialog Open", 0)]
        LogSendValidationDialog = 5102,

        /// <summary>
        /// An event to log that a send validation dialog has been confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Send Validation Dialog Accepted", 0)]
        LogSendValidationDialogConfirmed = 5103,

        /// <summary>
        /// An event to log a tag request dialog being opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Tag Request Dialog Presented", 0)]
        LogTagRequestDialogPresented = 5104,

        /// <summary>
        /// An event to log a tag request dialog being confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Tag Request Dialog Accepted", 0)]
        LogTagRequestDialogConfirmed = 5105,

        /// <summary>
        /// An event to log a tag request drop down dialog being confirmed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Tag Request Drop Down Dialog Accepted. Selected: [{0}]", 1)]
        LogTagRequestDropDownSelected = 5106,

        /// <summary>
        /// An event to trace a failure to retrieve the session user address
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Failed to retrieve session user address. [{0}]", 1)]
        FailedToGetSessionUserAddress = 5107,

        /// <summary>
        /// An event to trace that ingestion has cancelled
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingestion cancelled", 0)]
        IngestionCancelled = 5108,

        /// <summary>
        /// An event to trace that ingestion requests have cancelled
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingestion request cancelled", 0)]
        IngestionRequestCancelled = 5109,

        /// <summary>
        /// An event to trace that the expansion thread has started 
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Expansion thread started", 0)]
        ExpansionThreadStarted = 5110,

        /// <summary>
        /// An event to trace that failed to set Max message settings
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Failed to get max submit message size. [{0}]", 1)]
        FailedToGetMaxSubmitMessageSize = 5111,

        /// <summary>
        /// An event to trace that mime has failed to load
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Failed to parse MimeMessage [{0}]", 1)]
        MimeParseException = 5112,

        /// <summary>
        /// An event to trace that we started sending a mail item
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Started sending mail item", 0)]
        StartedSendingMail = 5113,

        /// <summary>
        /// An event to trace that we finished sending a mail item (and how long it took)
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Finished sending mail item took=[{0}] Cancel=[{1}]", 2)]
        FinishedSendingMailTimed = 5114,

        /// <summary>
        /// An event to trace a generic faul t
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Fault with code=[0x{0}] and problem=[{1}] occurred in method=[{2}] of file=[{3} (line={4})]", 5)]
        GenericFault = 5115,

        /// <summary>
        /// An event to trace a generic exception
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Caught exception of type=[{0}] with message=[{1}]", 2)]
        GenericException = 5116,

        /// <summary>
        /// A verbose event to trace when the Outlook process activity is resumed
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Outlook activity resumed [{0}|{1}]", 2)]
        OutlookActivityResumed = 5117,

        /// <summary>
        /// A verbose event to trace when the Outlook process activity has ceased
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Outlook activity ceased [{0}|{1}]", 2)]
        OutlookActivityCeased = 5118,

        /// <summary>
        /// A verbose event to trace when an auto attach Outlook item is opened
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "{0} [{1}] opened", 2)]
        OutlookWindowOpened = 5119,

        /// <summary>
        /// A verbose event to trace when the active state of an auto attach Outlook item changes
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "{0} [{1}] active state changed to {2}", 3)]
        OutlookWindowActiveStateChanged = 5120,

        /// <summary>
        /// A verbose event to trace when an auto attach Outlook item is closed
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "{0} [{1}] closed", 2)]
        OutlookWindowClosed = 5121,

        /// <summary>
        /// A verbose event to trace when the ingest rate changes
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Ingestion rate changed to: {0}", 1)]
        IngestionRateChanged = 5122,

        /// <summary>
        /// A verbose event to trace initializing the expansion cache
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Initialising expansion cache", 0)]
        ExpansionCacheInitialising = 5123,

        /// <summary>
        /// A verbose event to trace that read from the expansion cache has started
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Reading expansion cache for userId=[{0}]", 1)]
        ExpansionCacheReadStart = 5124,

        /// <summary>
        /// A verbose event to trace initializing the expansion cache
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Deserialise result=[{0}] while initialising expansion cache", 1)]
        ExpansionCacheDeserialiseResult = 5125,

        /// <summary>
        /// An event to trace an error while reading from the expansion cache
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Caught exception while reading expansion cache with message=[{0}]", 1)]
        ExpansionCacheReadError = 5126,

        /// <summary>
        /// A verbose event to trace that write to the expansion cache has started
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Writing expansion cache for userId=[{0}]", 1)]
        ExpansionCacheWriteStart = 5127,

        /// <summary>
        /// A verbose event to trace that serialsiation of the expansion cache completed without error
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Serialisation of the expansion cache completed successfully.", 0)]
        ExpansionCacheSerialiseComplete = 5128,

        /// <summary>
        /// An event to trace an error while writing to the expansion cache
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Caught exception while writing expansion cache with message=[{0}]", 1)]
        ExpansionCacheWriteError = 5129,
        
        // Start of 6000 range

        /// <summary>
        /// Finished checking resiliency  keys
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Finished checking Outlook resiliency keys in=[{0}] which took=[{1}]", 2)]
        ResiliencyKeyCheckFinished = 6000,

        /// <summary>
        /// Failed while checking resiliency keys
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed while checking Outlook resiliency keys with error:\r\n[{0}]", 1)]
        ResiliencyKeyCheckFailed = 6001,
        
        /// <summary>
        /// Key doesn't exist in the registry
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Expected resiliency key=[{0}], but the key is missing.", 1)]
        ResiliencyKeyMissing = 6002,
        
        /// <summary>
        ///  Key not configured as expected
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Expected resiliency key=[{0}], but found key=[{1}].", 2)]
        ResiliencyKeyMisconfigured = 6003,
        
        /// <summary>
        /// Key configured as expected
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Resiliency key=[{0}], configured as expected.", 1)]
        ResiliencyKeyAsExpected = 6004,

        /// <summary>
        /// When no field is available on the request tag form
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Expected question to be set up in RequestTag, but the question is missing", 0)]
        QuestionMissingFromRequestTag = 6005,
        
        // Start of 7000 range
        
        /// <summary>
        /// An event to trace load process started
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin load process started", 0)]
        TelemetryStartupLoadBegin = 7000,
        
        /// <summary>
        /// An event to trace load process completed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin load process completed", 0)]
        TelemetryStartupLoadCompleted = 7001,
        
        /// <summary>
        /// An event to trace load process timing duration
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Addin load process took=[{0}]", 1)]
        TelemetryStartupLoadDuration = 7002,
        
        /// <summary>
        /// An event to trace resiliency keys present
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Resiliency keys present", 0)]
        TelemetryResiliencyKeysPresent = 7003,
        
        /// <summary>
        /// An event to trace resiliency keys missing
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Resiliency keys not present", 0)]
        TelemetryResiliencyKeysNotPresent = 7004,
        
        /// <summary>
        /// An event tos log failing to set OpinionIds to existing opinionIds property
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to set OpinionIds to existing opinionIds property - RetryLeft=[{0}] Container Key=[{1}] OpinionId=[{2}] Exception - [{3}]", 4)]
        FailedToSetOpinionIdsToExistingProperty = 7005,
        
        /// <summary>
        /// An event to log failing to set OpinionIds to new opinionId property
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to set OpinionIds to new opinionId property. Container Key=[{0}] OpinionId=[{1}] Exception - [{2}]", 3)]
        FailedToSetNewOpinionIds = 7006,
        
        /// <summary>
        /// An event to trace that an OpinionContainer has been removed
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Removed OpinionContainer. Key=[{0}]. Count=[{1}]", 2)]
        RemovedOpinionContainer = 7007,
        
        /// <summary>
        /// An event to trace that an OpinionContainer has been initialized
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Initialized OpinionContainer. Key=[{0}]. Count=[{1}]", 2)]
        InitializedOpinionContainer = 7008,
        
        /// <summary>
        /// An event to trace that an OpinionContainer has been updated
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Updated OpinionContainer. Key=[{0}]. OpinionContainer count=[{1}] Existing OpinionIds count=[{2}]", 3)]
        UpdatedOpinionContainer = 7009,

        /// <summary>
        /// An event to trace that there is no Opinions property on an existing OpinionContainer and it will therefore be initialized
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Opinions Property missing on OpinionId container initialization. Key=[{0}]", 1)]
        OpinionsPropertyMissingOnInitialization = 7010,
        
        /// <summary>
        /// An event to trace that executing a delegate has failed with an exception
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Execution of delegate=[{0}] failed with exception=[{1}]", 2)]
        DelegateException = 7011,
        
        /// <summary>
        /// An event to trace that executing a delegate has failed with an inner exception
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Execution of delegate=[{0}] failed with inner exception=[{1}]", 2)]
        DelegateInnerException = 7012,

        /// <summary>
        /// An event to log when invoking a delegate...
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Execution of delegate=[{0}] starting...", 1)]
        DelegateLogBefore = 7013,

        /// <summary>
        /// An event to log when completing the invocation of a delegate...
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Execution of delegate=[{0}] complete", 1)]
        DelegateLogAfter = 7014,

        /// <summary>
        /// An event to log how long a delegate took...
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Execution of delegate=[{0}] took=[{1}] milliseconds", 2)]
        DelegateTiming = 7015,

        /// <summary>
        /// An event to log when acquiring a mutex...
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Mutex acquired. Operation=[{0}]", 1)]
        MutexAcquired = 7016,

        /// <summary>
        /// An event to log when releasing a mutex...
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Mutex released. Operation=[{0}]", 1)]
        MutexReleased = 7017,

        /// <summary>
        /// Warn that ingestion did not start
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Ingestion did not start due to ShouldIngest=[{0}] and RiskBasedProtectionServer=[{1}]", 2)]
        IngestNotStarted = 7018,

        /// <summary>
        /// Ingestion settings have changed, so we cancel ingestion
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingestion settings changed. Cancelling...", 0)]
        IngestionSettingsChanged = 7019,

        /// <summary>
        /// When ingestion finds an unknown recipient e.g. trying to ingest GroupWise mail.
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Unknown recipient found. Address=[{0}]", 1)]
        UnknownRecipientFound = 7020,

        /// <summary>
        /// When ingestion computes the SenderAddress as EMPTY
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "SenderAddress is missing. This could be caused by misconfiguration of global address list permissions.", 0)]
        SenderAddressMissing = 7021,

        /// <summary>
        /// A thread has started...
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Thread started. Name=[{0}], Id=[{1}]", 2)]
        ThreadStarted = 7022,

        /// <summary>
        /// A thread has ended...
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Thread ended. Name=[{0}], Id=[{1}]", 2)]
        ThreadEnded = 7023,

        /// <summary>
        /// Call to Namespace.MAPIOBJECT get, which is known to throw a com exception. Calling it just to catch the exception helps, but what we really need is a clean method!
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Namespace.MAPIOBJECT get called. Name=[{0}], Id=[{1}]", 2)]
        NamespaceMapiObjectGet = 7024,

        [TraceEventFormat(TraceEventType.Information, "Outlook became active. Explorers=[{0}], Inspectors=[{1}]", 2)]
        ActiveStateChanged = 7025,

        [TraceEventFormat(TraceEventType.Information, "Outlook became inactive. Explorers=[{0}], Inspectors=[{1}]", 2)]
        ActiveStateChangedToInactive = 7026,

        [TraceEventFormat(TraceEventType.Error, "Execution of delegate=[{0}] failed with outer exception=[{1}]", 2)]
        DelegateOuterException = 7027,

        [TraceEventFormat(TraceEventType.Error, "Failed to open the secure vault message. Exception=[{0}]", 1)]
        FailedToOpenSecureVaultMessage1 = 7028,

        [TraceEventFormat(TraceEventType.Information, "Reading mail items for Ingestion", 0)]
        PriorToIngestionRead = 7029
    }
}
