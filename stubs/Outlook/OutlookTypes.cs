// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook), not Microsoft's code: plain
// interfaces with only the members the add-in, Obrabex.Sdx.Common and the SdxViewer call. Working
// implementations are in OutlookStandIn.cs. There is no COM behind them.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object ActiveWindow();
        object CreateItem(OlItemType ItemType);
        NameSpace GetNamespace(string Type);
        NameSpace Session { get; }
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }
        string Version { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
    }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public interface ApplicationEvents_11_Event
    {
        /// <summary>
        /// In this stub ItemSend is the only application event. Outlook's
        /// ApplicationEvents_11_Event also raises others, such as Startup, Quit and NewMail, and
        /// none of them can be subscribed to here.
        /// </summary>
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    /// <summary>
    /// Unlike the interop assembly, where Application is marked as a COM class so that `new
    /// Application()` starts Outlook, this stub interface has no such marking. `new Application()`
    /// will not compile here, so an instance must come from an implementing class.
    /// </summary>
    public interface Application : _Application, ApplicationEvents_11_Event { }

    public interface _NameSpace
    {
        Accounts Accounts { get; }
        Application Application { get; }
        Categories Categories { get; }
        Recipient CurrentUser { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        object MAPIOBJECT { get; }
        Recipient CreateRecipient(string RecipientName);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
        void Logon(object Profile = null, object Password = null, object ShowDialog = null, object NewSession = null);
    }

    public interface NameSpace : _NameSpace { }

    public interface _MailItem
    {
        Attachments Attachments { get; }
        string BCC { get; set; }
        string CC { get; set; }
        string To { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string Categories { get; set; }
        string ConversationIndex { get; }
        string EntryID { get; }
        Inspector GetInspector { get; }
        OlImportance Importance { get; set; }
        ItemProperties ItemProperties { get; }
        UserProperties UserProperties { get; }
        object MAPIOBJECT { get; }
        string MessageClass { get; set; }
        object Parent { get; }
        PropertyAccessor PropertyAccessor { get; }
        bool ReadReceiptRequested { get; set; }
        System.DateTime ReceivedTime { get; }
        Recipients Recipients { get; }
        Account SendUsingAccount { get; set; }
        AddressEntry Sender { get; set; }
        string SenderEmailAddress { get; }
        string SenderName { get; }
        bool Sent { get; }
        System.DateTime SentOn { get; }
        int Size { get; }
        string Subject { get; set; }
        bool Submitted { get; }
        bool UnRead { get; set; }
        void Close(OlInspectorClose SaveMode);
        object Copy();
        void Delete();
        void Display(object Modal = null);
        MailItem Forward();
        object Move(MAPIFolder DestFldr);
        MailItem Reply();
        MailItem ReplyAll();
        void Save();
        void Send();
    }

    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_AfterWriteEventHandler();
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ReplyAllEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ForwardEventHandler(object Forward, ref bool Cancel);
    public delegate void ItemEvents_10_CustomPropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_AttachmentRemoveEventHandler(Attachment Attachment);

    /// <summary>The item events; the names clash with _MailItem's methods, so callers subscribe through this interface.</summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_AfterWriteEventHandler AfterWrite;
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_ReplyEventHandler Reply;
        event ItemEvents_10_ReplyAllEventHandler ReplyAll;
        event ItemEvents_10_ForwardEventHandler Forward;
        event ItemEvents_10_CustomPropertyChangeEventHandler CustomPropertyChange;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
    }

    /// <summary>
    /// In the interop assembly, MailItem also carries a COM class marking; here it is a plain
    /// interface. Mail items come only from implementations such as CreateItem's result, never from
    /// `new MailItem()`.
    /// </summary>
    public interface MailItem : _MailItem, ItemEvents_10_Event { }

    public interface _AppointmentItem
    {
        string ConversationIndex { get; }
        ItemProperties ItemProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        Recipients Recipients { get; }
        Account SendUsingAccount { get; set; }
    }

    public interface AppointmentItem : _AppointmentItem { }

    public interface _Explorer
    {
        object ActiveInlineResponse { get; }
        string Caption { get; }
        Selection Selection { get; }
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_DeactivateEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_DeactivateEventHandler Deactivate;
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event { }

    public interface _Inspector
    {
        string Caption { get; }
        object CurrentItem { get; }
        void Activate();
    }

    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_DeactivateEventHandler();

    /// <summary>Activate clashes with _Inspector.Activate(), so callers subscribe through this interface.</summary>
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_DeactivateEventHandler Deactivate;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event { }

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    /// <summary>
    /// Outlook's Explorers collection can also be indexed to fetch a single window. This stub
    /// offers only Count and enumeration; the same holds for Inspectors below.
    /// </summary>
    public interface _Explorers : IEnumerable
    {
        int Count { get; }
    }

    public interface Explorers : _Explorers, ExplorersEvents_Event { }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface _Inspectors : IEnumerable
    {
        int Count { get; }
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event { }

    /// <summary>Indexes are 1-based, as in Outlook.</summary>
    public interface Selection : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }

    public interface Attachment
    {
        string DisplayName { get; set; }
        string FileName { get; }
        string PathName { get; }
        int Position { get; set; }
        PropertyAccessor PropertyAccessor { get; }
        int Size { get; }
        OlAttachmentType Type { get; }
        void Delete();
        void SaveAsFile(string Path);
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);
        void Remove(int Index);
    }

    public interface Recipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
        string Name { get; }
        int Type { get; set; }
        bool Resolve();
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }

    public interface AddressEntry
    {
        string Address { get; }
        string Name { get; }
        string Type { get; }
        ExchangeUser GetExchangeUser();
    }

    public interface _ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface ExchangeUser : _ExchangeUser, AddressEntry { }

    public interface _Account
    {
        string SmtpAddress { get; }
        OlAccountType AccountType { get; }
        Store DeliveryStore { get; }
    }

    public interface Account : _Account { }

    public interface _Accounts : IEnumerable
    {
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Accounts : _Accounts { }

    public interface MAPIFolder
    {
        Folders Folders { get; }
        Items Items { get; }
        string Name { get; }
        Store Store { get; }
    }

    public interface Folder : MAPIFolder { }

    public interface _Folders : IEnumerable
    {
        int Count { get; }
        MAPIFolder this[object Index] { get; }
    }

    public interface Folders : _Folders { }

    public interface _Items : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        Items Restrict(string Filter);
    }

    public interface Items : _Items { }

    public interface _Store
    {
        PropertyAccessor PropertyAccessor { get; }
        string StoreID { get; }
    }

    public interface Store : _Store { }

    public interface Category
    {
        string Name { get; }
    }

    public interface Categories : IEnumerable
    {
        int Count { get; }
        Category this[object Index] { get; }
        Category Add(string Name, object Color = null, object ShortcutKey = null);
        void Remove(object Index);
    }

    public interface ItemProperty
    {
        object Value { get; set; }
    }

    public interface ItemProperties : IEnumerable
    {
        ItemProperty this[object Index] { get; }
        ItemProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);
    }

    public interface UserProperty : ItemProperty { }

    public interface UserProperties : IEnumerable
    {
        UserProperty this[object Index] { get; }
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);
    }
}
