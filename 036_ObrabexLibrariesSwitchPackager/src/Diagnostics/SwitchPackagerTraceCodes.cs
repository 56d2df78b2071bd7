using System.Diagnostics;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.SwitchPackager.Diagnostics
{
    /// <summary>
    /// Swtich Packager Trace codes 
    /// </summary>
    public enum SwitchPackagerTraceCodes
    {
        /// <summary>
        /// The starting creation
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Starting package creation for package with id [{0}]", 1)]
        StartingCreation = 9000,

        /// <summary>
        /// The pipeline operation started
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] started", 1)]
        PipelineOperationStarted = 9001,

        /// <summary>
        /// The pipeline operation completed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] completed - Elapsed [{1}] milliseconds", 2)]
        PipelineOperationCompleted = 9002,

        /// <summary>
        /// The attaching switch file
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Attaching .switch file", 0)]
        AttachingSwitchFile = 9003,

        /// <summary>
        /// The creating package plan
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Creating package plan for [{0}]", 1)]
        CreatingPackagePlan = 9004,

        /// <summary>
        /// The creating encrypted switch message
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Creating encrypted switch Message", 0)]
        CreatingEncryptedSwitchMessage = 9005,

        /// <summary>
        /// The creating dem selection parameters
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Creating Dem selection parameters", 0)]
        CreatingDemSelectionParameters = 9006,

        /// <summary>
        /// The set HTML Body operation
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Setting HTML Body", 0)]
        SetHtmtBodyOperation = 9007,

        /// <summary>
        /// The failed to replace LFT on send
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed to replace LFT file on send plain [{0}]\r\n[{1}]", 2)]
        FailedToReplaceLftOnSend = 9008,

        /// <summary>
        /// The failed run pipeline operation
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Unexpected error in pipeline operation occured [{0}]", 1)]
        FailedRunPipelineOperation = 9009,

        /// <summary>
        /// The failed run pipeline
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Unexpected error in pipeline occured [{0}]", 1)]
        FailedRunPipeline = 9010,

        /// <summary>
        /// The failed pipeline enrichment
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Unexpected error in pipeline enrichment [{0}]", 1)]
        FailedPipelineEnrichment = 9011,

        /// <summary>
        /// The categories disabled
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Switch Categories disabled", 0)]
        CategoriesDisabled = 9012,

        /// <summary>
        /// The categories disabled for label
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Switch Categories disabled for label [{0}]", 1)]
        CategoriesDisabledForLabel = 9013,

        /// <summary>
        /// The failed to set category
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Failed to set the Switch Category of the item [{0}]", 1)]
        FailedToSetCategory = 9014,

        /// <summary>
        /// The gateway mode minimum size kb calculation
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Message Size [Message={0}] [LFTAttachments={1}] [Total={2}] MinimumSizeKb [{3}] ExchangeLimit [{4}] ForceGatewayMode [{5}]", 6)]
        GatewayModeMinimumSizeKbCalculation = 9015,

        /// <summary>
        /// The failed to force expand recipient
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to force expand recipients [{0}]", 1)]
        FailedToForceExpandRecipient = 9016,

        /// <summary>
        /// The failed to add tags to mapi properties
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Failed to add mapi tags [{0}]", 1)]
        FailedToAddTagsToMapiProperties = 9017,

        /// <summary>
        /// The user cancelled operation
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "User cancelled out of operation [{0}] reason: [{1}]", 2)]
        UserCancelledOperation = 9018,

        /// <summary>
        /// The operation exception
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Error occured in operation [{0}] : [{1}]", 2)]
        OperationException = 9019,

        /// <summary>
        /// The operation complete
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Operation [{0}] finished successfully", 1)]
        OperationComplete = 9020,

        /// <summary>
        /// The add attachment to container
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Add attachment to container", 1)]
        AddAttachmentToContainer = 9021,

        /// <summary>
        /// The remove attachment from container
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Remove attachment from container", 1)]
        RemoveAttachmentFromContainer = 9022,

        /// <summary>
        /// The sdx wrapper item disabled
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Skipping as Switch is disabled for this message", 0)]
        SdxWrapperItemDisabled = 9023,

        /// <summary>
        /// The id check
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Performing SwitchId Check Sender is [{0}]: and Switch user is: [{1}]", 2)]
        PerformingSwitchIdCheck = 9024,

        /// <summary>
        /// The switch id check passed
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "SwitchId passed", 0)]
        SwitchIdCheckPassed = 9025,

        /// <summary>
        /// The switch id check disabled
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "SwitchId check is disabled", 0)]
        SwitchIdCheckDisabled = 9026,

        /// <summary>
        /// The operation discard
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Email discarded due to operation [{0}]", 1)]
        OperationDiscard = 9027,

        /// <summary>
        /// The recipient clear
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Prior to clear recipient [{0}] exist", 1)]
        RecipientClear = 9028,

        /// <summary>
        /// The recipient added
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Recipient added. Recipients now [{0}]", 1)]
        RecipientAdded = 9029,

        /// <summary>
        /// The flat address provided
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Flat addresses provided [{0}]", 1)]
        FlatAddressProvided = 9030,

        /// <summary>
        /// The attachment disposed
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Outlook attachment disposed due to deletion [{0}]", 1)]
        AttachmentDisposed = 9031,

        /// <summary>
        /// The recipient expansion results
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Recipient expansion results [Success={0}, Failed={1}, Stale={2}]", 3)]
        RecipientExpansionResults = 9032,

        /// <summary>
        /// The recipient list already expanded
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "The recipient list has already been expanded", 0)]
        RecipientListAlreadyExpanded = 9033,

        /// <summary>
        /// The performing local recipient expansion
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "The recipient list has not been expanded, performing local expansion", 0)]
        PerformingLocalRecipientExpansion = 9034,

        // Codes the Outlook add-in traces.
        [TraceEventFormat(TraceEventType.Information, "Attaching .switch file to email", 0)]
        AttachingSwitchFileToEmailStart = 9035,

        [TraceEventFormat(TraceEventType.Verbose, "Attachment copied", 0)]
        AttachmentCopied = 9036,

        [TraceEventFormat(TraceEventType.Information, "Switch Categories ignored for label [{0}]", 1)]
        CategorisationForLabelsIgnored = 9037,

        [TraceEventFormat(TraceEventType.Information, "Switch Categories ignored", 0)]
        CategorisationIgnored = 9038,

        [TraceEventFormat(TraceEventType.Information, "Converting to switch: Message Size [Message={0}] [LFTAttachments={1}] [Total={2}] MinimumSizeKb [{3}] ExchangeLimit [{4}] ForceGatewayMode [{5}]", 6)]
        ConvertingToSwitch = 9039,

        [TraceEventFormat(TraceEventType.Information, "Creating package for mechanism type [{0}]", 1)]
        CreatePackagePipelineOperation_Info = 9040,

        [TraceEventFormat(TraceEventType.Information, "Creating package with id [{0}]", 1)]
        CreatingPackage = 9041,

        [TraceEventFormat(TraceEventType.Information, "DLP response mechanism type [{0}]", 1)]
        DlpResponseType = 9042,

        [TraceEventFormat(TraceEventType.Verbose, "Forcing recipient expansion: [{0}] recipients", 1)]
        ForcingRecipientExpansionStart = 9043,

        [TraceEventFormat(TraceEventType.Verbose, "Forced recipient expansion: [{0}] recipients", 1)]
        ForcingRecipientExpansionEnd = 9044,

        [TraceEventFormat(TraceEventType.Error, "Failed to force expand recipients [{0}]", 1)]
        ForcingRecipientExpansionFailure = 9045,

        [TraceEventFormat(TraceEventType.Information, "Showing message box", 0)]
        GenericMessageBox = 9046,

        [TraceEventFormat(TraceEventType.Error, "Invalid mapi tag format [{0}]", 1)]
        InvalidMapiTagFormat = 9047,

        [TraceEventFormat(TraceEventType.Information, "Message sent flat to [{0}] recipients", 1)]
        MessageSentFlat = 9048,

        [TraceEventFormat(TraceEventType.Verbose, "Rbp recipient expansion [Success={0}, Failed={1}, Stale={2}]", 3)]
        RbpExpansionStats = 9049,

        [TraceEventFormat(TraceEventType.Verbose, "Using Rbp recipient expansion", 0)]
        RbpExpansionUsed = 9050,

        [TraceEventFormat(TraceEventType.Warning, "Removal of fake attachment [{0}] from Outlook failed\r\n[{1}]", 2)]
        RemovalOfFakeAttachmentsFromOutlookFailed = 9051,

        [TraceEventFormat(TraceEventType.Verbose, "Retrying add of date sent", 0)]
        RetryAddDateSent = 9052,

        [TraceEventFormat(TraceEventType.Information, "Skipping as Switch is disabled for this message", 0)]
        SwitchDisabledForItem = 9053,

        [TraceEventFormat(TraceEventType.Verbose, "The recipient list has not been expanded, performing local expansion", 0)]
        UsingLocalRecipientExpansion = 9054,

        [TraceEventFormat(TraceEventType.Verbose, "Performing SwitchId Check Sender is [{0}]: and Switch user is: [{1}]", 2)]
        ValidateSwitchIdCheck = 9055,

        [TraceEventFormat(TraceEventType.Verbose, "SwitchId passed", 0)]
        ValidateSwitchIdCheckSuccess = 9056,
    }
}
