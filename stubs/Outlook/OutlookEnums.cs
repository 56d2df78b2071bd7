// Stand-in for the Outlook object model's enums (Microsoft.Office.Interop.Outlook), not Microsoft's code:
// only the values the callers name. Where the SdxViewer's embedded copy gives a number, it is the same here.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType { olByValue = 1, olEmbeddeditem = 5, olOLE = 6, olWebAttachment = 7 }

    public enum OlAccountType { olImap = 1 }

    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlUserPropertyType { olText = 1, olYesNo = 6 }

    public enum OlCategoryColor { olCategoryColorNone = -1, olCategoryColorOrange = 2 }

    public enum OlCategoryShortcutKey { olCategoryShortcutKeyNone = 0 }

    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderSentMail = 5 }

    public enum OlExchangeConnectionMode { olCachedConnectedFull = 700, olOnline = 800 }

    public enum OlInspectorClose { olDiscard = 1 }

    public enum OlItemType { olMailItem = 0 }

    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }

    /// <summary>Only used as a field type by the callers; no value is named.</summary>
    public enum OlDisplayType { }
}
