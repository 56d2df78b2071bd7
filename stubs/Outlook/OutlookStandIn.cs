// Stand-in for Outlook (not Microsoft's code): plain in-memory implementations of the Outlook object model
// and Office Core interfaces declared in this project, for a host that plays Outlook's part and for tests.
// Events follow from the actions, as in Outlook: Send() raises Send and ItemSend, Save() Write and
// AfterWrite, Display() NewInspector and Open, Reply()/ReplyAll()/Forward() their events, Attachments.Add/
// Remove/Delete AttachmentAdd/AttachmentRemove, a user property's new value CustomPropertyChange.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using OL = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>Outlook's collections are 1-based; a bad index throws as Outlook does.</summary>
    public abstract class OneBasedList<T> : IEnumerable where T : class
    {
        internal readonly List<T> Entries = new List<T>();

        public int Count => Entries.Count;

        protected T At(object index)
        {
            var i = Convert.ToInt32(index);
            if (i < 1 || i > Entries.Count) throw new COMException("Array index out of bounds.");
            return Entries[i - 1];
        }

        public IEnumerator GetEnumerator() => Entries.ToList().GetEnumerator();

        internal static bool Given(object optional) => optional != null && !(optional is Missing);
    }

    public class Application : OL.Application
    {
        public Application(string version)
        {
            Version = version;
            Session = new NameSpace { Application = this };
        }

        public string Version { get; }
        public NameSpace Session { get; }
        public ExplorerList Explorers { get; } = new ExplorerList();
        public InspectorList Inspectors { get; } = new InspectorList();
        public ComAddInList COMAddIns { get; } = new ComAddInList();

        public event OL.ApplicationEvents_11_ItemSendEventHandler ItemSend;

        OL.NameSpace OL._Application.Session => Session;
        OL.Explorers OL._Application.Explorers => Explorers;
        OL.Inspectors OL._Application.Inspectors => Inspectors;
        COMAddIns OL._Application.COMAddIns => COMAddIns;

        /// <summary>The explorer opened or activated last.</summary>
        public OL.Explorer ActiveExplorer() => Explorers.Entries.LastOrDefault();

        public OL.Inspector ActiveInspector() => Inspectors.Entries.LastOrDefault();

        /// <summary>
        /// An open inspector always wins here, even when an explorer was activated after it; in
        /// Outlook ActiveWindow returns whichever window is topmost, which can be an explorer while
        /// inspectors are open.
        /// </summary>
        public object ActiveWindow() => (object)ActiveInspector() ?? ActiveExplorer();

        public object CreateItem(OL.OlItemType ItemType)
        {
            // Outlook's CreateItem also makes appointments, contacts, tasks and the other item
            // types; here every type but olMailItem throws.
            if (ItemType != OL.OlItemType.olMailItem) throw new COMException("This item type is not supported by the stand-in.");
            return new MailItem(this);
        }

        public OL.NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI") throw new COMException("Only the MAPI namespace exists.");
            return Session;
        }

        internal bool RaiseItemSend(object item)
        {
            var cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            return cancel;
        }
    }

    public class NameSpace : OL.NameSpace
    {
        private readonly Dictionary<OL.OlDefaultFolders, Folder> _defaultFolders = new Dictionary<OL.OlDefaultFolders, Folder>();
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public AccountList Accounts { get; } = new AccountList();
        public Application Application { get; internal set; }
        public CategoryList Categories { get; } = new CategoryList();
        public OL.Recipient CurrentUser { get; set; }
        public OL.OlExchangeConnectionMode ExchangeConnectionMode { get; set; }
        public object MAPIOBJECT { get; set; }

        OL.Accounts OL._NameSpace.Accounts => Accounts;
        OL.Application OL._NameSpace.Application => Application;
        OL.Categories OL._NameSpace.Categories => Categories;

        public Folder GetDefaultFolder(OL.OlDefaultFolders FolderType)
        {
            if (!_defaultFolders.TryGetValue(FolderType, out var folder))
                _defaultFolders[FolderType] = folder = new Folder(this, FolderType.ToString());
            return folder;
        }

        OL.MAPIFolder OL._NameSpace.GetDefaultFolder(OL.OlDefaultFolders FolderType) => GetDefaultFolder(FolderType);

        /// <summary>A recipient for the name; an SMTP address resolves at once.</summary>
        public OL.Recipient CreateRecipient(string RecipientName)
        {
            // Outlook's CreateRecipient returns an unresolved recipient until Resolve is called;
            // here the SMTP check runs at once, so an address with "@" is already resolved on
            // return.
            var recipient = new Recipient(RecipientName);
            recipient.Resolve();
            return recipient;
        }

        /// <summary>The in-memory session is always logged on.</summary>
        public void Logon(object Profile = null, object Password = null, object ShowDialog = null, object NewSession = null)
        {
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
            EntryIDItem != null && _items.TryGetValue(EntryIDItem, out var item)
                ? item
                : throw new COMException("The message could not be found.");

        internal string Register(object item)
        {
            var id = Guid.NewGuid().ToString("N").ToUpperInvariant();
            _items[id] = item;
            return id;
        }

        internal void Forget(string entryId)
        {
            if (entryId != null) _items.Remove(entryId);
        }
    }

    public class Folder : OL.Folder
    {
        private FolderList _folders;

        internal Folder(NameSpace session, string name)
        {
            Session = session;
            Name = name;
        }

        internal NameSpace Session { get; }
        public string Name { get; }
        public FolderList Folders => _folders ?? (_folders = new FolderList(Session));
        public ItemList Items { get; } = new ItemList();
        public Store Store { get; set; } = new Store();

        OL.Folders OL.MAPIFolder.Folders => Folders;
        OL.Items OL.MAPIFolder.Items => Items;
        OL.Store OL.MAPIFolder.Store => Store;
    }

    public class FolderList : OneBasedList<Folder>, OL.Folders
    {
        private readonly NameSpace _session;

        internal FolderList(NameSpace session)
        {
            _session = session;
        }

        /// <summary>
        /// A folder name passed as Index throws FormatException from Convert.ToInt32 here, while
        /// Outlook's Folders also accepts a name and returns the subfolder with that name.
        /// </summary>
        public OL.MAPIFolder this[object Index] => At(Index);

        /// <summary>Host side: a new subfolder.</summary>
        public Folder Add(string name)
        {
            var folder = new Folder(_session, name);
            Entries.Add(folder);
            return folder;
        }
    }

    public class ItemList : OneBasedList<object>, OL.Items
    {
        private static readonly Regex Clause = new Regex(@"^\s*\[(\w+)\]\s*(>=|<=|<>|>|<|=)\s*'([^']*)'\s*$");

        public object this[object Index] => At(Index);

        /// <summary>Items matching a filter of "[Property] op 'value'" clauses joined by AND (dates in the current culture).</summary>
        public OL.Items Restrict(string Filter)
        {
            // Only plain clauses joined by AND are read; Outlook's Restrict also takes OR, NOT,
            // parentheses and "@SQL=" DASL filters, which reach ParseClause here and throw
            // COMException.
            var clauses = Regex.Split(Filter, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(ParseClause).ToList();
            var result = new ItemList();
            result.Entries.AddRange(Entries.Where(item => clauses.All(matches => matches(item))));
            return result;
        }

        private static Func<object, bool> ParseClause(string text)
        {
            var match = Clause.Match(text);
            if (!match.Success) throw new COMException($"The stand-in cannot read the filter \"{text}\".");
            var property = match.Groups[1].Value;
            var op = match.Groups[2].Value;
            var value = match.Groups[3].Value;
            return item =>
            {
                var actual = item.GetType().GetProperty(property)?.GetValue(item);
                if (actual == null) return false;
                // Every value that is not a DateTime is compared as text, so a numeric property
                // compares digit by digit ("10" sorts before "9"), where Outlook compares numbers
                // by value.
                var c = actual is DateTime date
                    ? date.CompareTo(DateTime.Parse(value))
                    : string.Compare(Convert.ToString(actual), value, StringComparison.OrdinalIgnoreCase);
                switch (op)
                {
                    case ">": return c > 0;
                    case "<": return c < 0;
                    case ">=": return c >= 0;
                    case "<=": return c <= 0;
                    case "<>": return c != 0;
                    default: return c == 0;
                }
            };
        }
    }

    public class Store : OL.Store
    {
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public string StoreID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        OL.PropertyAccessor OL._Store.PropertyAccessor => PropertyAccessor;
    }

    /// <summary>MAPI properties by schema name; reading one that was never set throws, as in Outlook.</summary>
    public class PropertyAccessor : OL.PropertyAccessor
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetProperty(string SchemaName) =>
            _values.TryGetValue(SchemaName, out var value)
                ? value
                : throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.");

        public void SetProperty(string SchemaName, object Value) => _values[SchemaName] = Value;
    }

    public class MailItem : OL.MailItem
    {
        private readonly Application _application;
        private OL.ItemEvents_10_SendEventHandler _send;
        private OL.ItemEvents_10_WriteEventHandler _write;
        private OL.ItemEvents_10_AfterWriteEventHandler _afterWrite;
        private OL.ItemEvents_10_OpenEventHandler _open;
        private OL.ItemEvents_10_ReplyEventHandler _reply;
        private OL.ItemEvents_10_ReplyAllEventHandler _replyAll;
        private OL.ItemEvents_10_ForwardEventHandler _forward;
        private OL.ItemEvents_10_CustomPropertyChangeEventHandler _customPropertyChange;
        private OL.ItemEvents_10_AttachmentAddEventHandler _attachmentAdd;
        private OL.ItemEvents_10_AttachmentRemoveEventHandler _attachmentRemove;
        private string _htmlBody;
        private Inspector _inspector;

        public MailItem(Application application)
        {
            _application = application;
            Attachments = new AttachmentList(this);
            ItemProperties = new PropertyList(this);
        }

        public AttachmentList Attachments { get; }
        public RecipientList Recipients { get; } = new RecipientList();
        public PropertyList ItemProperties { get; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public string Body { get; set; }
        public OL.OlBodyFormat BodyFormat { get; set; }
        public string Categories { get; set; }
        public string ConversationIndex { get; set; }
        public string EntryID { get; private set; }
        public OL.OlImportance Importance { get; set; } = OL.OlImportance.olImportanceNormal;
        public object MAPIOBJECT { get; set; }
        public string MessageClass { get; set; } = "IPM.Note";
        public object Parent { get; private set; }
        public bool ReadReceiptRequested { get; set; }
        public DateTime ReceivedTime { get; set; }
        public OL.Account SendUsingAccount { get; set; }
        public OL.AddressEntry Sender { get; set; }
        public string SenderEmailAddress => Sender?.Address;
        public string SenderName => Sender?.Name;
        public bool Sent { get; private set; }
        public DateTime SentOn { get; private set; }
        public string Subject { get; set; }
        public bool Submitted { get; private set; }
        public bool UnRead { get; set; }

        /// <summary>Setting the HTML body makes the item an HTML mail; until then, as in Outlook, it is the text body rendered as an HTML page.</summary>
        public string HTMLBody
        {
            get => _htmlBody ?? "<html><body>" + System.Net.WebUtility.HtmlEncode(Body ?? "") + "</body></html>";
            set
            {
                _htmlBody = value;
                BodyFormat = OL.OlBodyFormat.olFormatHTML;
            }
        }

        public string To { get => Recipients.Names(OL.OlMailRecipientType.olTo); set => Recipients.Replace(OL.OlMailRecipientType.olTo, value); }
        public string CC { get => Recipients.Names(OL.OlMailRecipientType.olCC); set => Recipients.Replace(OL.OlMailRecipientType.olCC, value); }
        public string BCC { get => Recipients.Names(OL.OlMailRecipientType.olBCC); set => Recipients.Replace(OL.OlMailRecipientType.olBCC, value); }

        /// <summary>
        /// The size is counted from UTF-8 byte lengths of subject, text body and HTML body plus
        /// attachment bytes; Outlook reports the stored message size, which also counts headers and
        /// MAPI properties, so the figures differ.
        /// </summary>
        public int Size => Encoding.UTF8.GetByteCount((Subject ?? "") + (Body ?? "") + (HTMLBody ?? "")) + Attachments.Entries.Sum(a => a.Size);

        /// <summary>The item's window; made on first use and shown by Display.</summary>
        public Inspector GetInspector => _inspector ?? (_inspector = new Inspector(_application, this, Subject));

        OL.Attachments OL._MailItem.Attachments => Attachments;
        OL.Recipients OL._MailItem.Recipients => Recipients;
        OL.ItemProperties OL._MailItem.ItemProperties => ItemProperties;
        OL.UserProperties OL._MailItem.UserProperties => ItemProperties;
        OL.PropertyAccessor OL._MailItem.PropertyAccessor => PropertyAccessor;
        OL.Inspector OL._MailItem.GetInspector => GetInspector;

        event OL.ItemEvents_10_SendEventHandler OL.ItemEvents_10_Event.Send { add => _send += value; remove => _send -= value; }
        event OL.ItemEvents_10_WriteEventHandler OL.ItemEvents_10_Event.Write { add => _write += value; remove => _write -= value; }
        event OL.ItemEvents_10_AfterWriteEventHandler OL.ItemEvents_10_Event.AfterWrite { add => _afterWrite += value; remove => _afterWrite -= value; }
        event OL.ItemEvents_10_OpenEventHandler OL.ItemEvents_10_Event.Open { add => _open += value; remove => _open -= value; }
        event OL.ItemEvents_10_ReplyEventHandler OL.ItemEvents_10_Event.Reply { add => _reply += value; remove => _reply -= value; }
        event OL.ItemEvents_10_ReplyAllEventHandler OL.ItemEvents_10_Event.ReplyAll { add => _replyAll += value; remove => _replyAll -= value; }
        event OL.ItemEvents_10_ForwardEventHandler OL.ItemEvents_10_Event.Forward { add => _forward += value; remove => _forward -= value; }
        event OL.ItemEvents_10_CustomPropertyChangeEventHandler OL.ItemEvents_10_Event.CustomPropertyChange { add => _customPropertyChange += value; remove => _customPropertyChange -= value; }
        event OL.ItemEvents_10_AttachmentAddEventHandler OL.ItemEvents_10_Event.AttachmentAdd { add => _attachmentAdd += value; remove => _attachmentAdd -= value; }
        event OL.ItemEvents_10_AttachmentRemoveEventHandler OL.ItemEvents_10_Event.AttachmentRemove { add => _attachmentRemove += value; remove => _attachmentRemove -= value; }

        /// <summary>Shows the item: its inspector joins Application.Inspectors (NewInspector), then Open is raised; a cancelled Open closes it again.</summary>
        public void Display(object Modal = null)
        {
            // Modal is ignored and the call returns at once, where Outlook with Modal true waits
            // until the window closes.
            var inspector = GetInspector;
            if (_application.Inspectors.Entries.Contains(inspector)) return;
            _application.Inspectors.Add(inspector);
            var cancel = false;
            _open?.Invoke(ref cancel);
            if (cancel) inspector.RaiseClose();
        }

        /// <summary>
        /// SaveMode is ignored: the item is neither saved nor discarded, whereas in Outlook olSave
        /// saves the item before the window closes.
        /// </summary>
        public void Close(OL.OlInspectorClose SaveMode) => _inspector?.RaiseClose();

        /// <summary>Raises Write; unless cancelled the item gets an EntryID (GetItemFromID finds it) and AfterWrite is raised.</summary>
        public void Save()
        {
            var cancel = false;
            _write?.Invoke(ref cancel);
            if (cancel) return;
            // No folder is set here, so Parent stays null and no folder's Items holds the item,
            // while Outlook puts a saved new mail in Drafts.
            if (EntryID == null) EntryID = _application.Session.Register(this);
            _afterWrite?.Invoke();
        }

        /// <summary>Raises the item's Send, then the application's ItemSend; unless one cancels, the item is sent now, goes to Sent Mail and its window closes.</summary>
        public void Send()
        {
            var cancel = false;
            _send?.Invoke(ref cancel);
            if (cancel || _application.RaiseItemSend(this)) return;
            // The same object stays usable and is in Sent Mail as soon as Send returns; in Outlook
            // the message goes through the Outbox and the sent MailItem object can no longer be
            // read afterwards.
            Submitted = true;
            Sent = true;
            SentOn = ReceivedTime = DateTime.Now;
            Move(_application.Session.GetDefaultFolder(OL.OlDefaultFolders.olFolderSentMail));
            _inspector?.RaiseClose();
        }

        public OL.MailItem Reply() => Respond(false, false);

        public OL.MailItem ReplyAll() => Respond(false, true);

        public OL.MailItem Forward() => Respond(true, false);

        private OL.MailItem Respond(bool forward, bool all)
        {
            // The body is copied as it is; Outlook's Reply, ReplyAll and Forward put the
            // original's header lines above the quoted body.
            var response = new MailItem(_application)
            {
                Subject = (forward ? "FW: " : "RE: ") + Subject,
                Body = Body,
                BodyFormat = BodyFormat,
                _htmlBody = _htmlBody
            };
            if (forward)
                foreach (var attachment in Attachments.Entries) response.Attachments.Copy(attachment);
            else
            {
                if (Sender != null) response.Recipients.Add(new Recipient(Sender.Name, Sender));
                if (all)
                    foreach (var recipient in Recipients.Entries.Where(r => r.Type != (int)OL.OlMailRecipientType.olBCC))
                        response.Recipients.Add(new Recipient(recipient.Name, recipient.AddressEntry) { Type = recipient.Type });
            }

            var cancel = false;
            if (forward) _forward?.Invoke(response, ref cancel);
            else if (all) _replyAll?.Invoke(response, ref cancel);
            else _reply?.Invoke(response, ref cancel);
            if (cancel) throw new COMException("The operation was cancelled.");
            return response;
        }

        /// <summary>A saved copy in the same folder.</summary>
        public object Copy()
        {
            var copy = new MailItem(_application)
            {
                Subject = Subject, Body = Body, _htmlBody = _htmlBody, BodyFormat = BodyFormat, Categories = Categories,
                ConversationIndex = ConversationIndex, Importance = Importance, MessageClass = MessageClass,
                ReadReceiptRequested = ReadReceiptRequested, SendUsingAccount = SendUsingAccount, Sender = Sender, UnRead = UnRead
            };
            foreach (var recipient in Recipients.Entries)
                copy.Recipients.Add(new Recipient(recipient.Name, recipient.AddressEntry) { Type = recipient.Type });
            foreach (var attachment in Attachments.Entries) copy.Attachments.Copy(attachment);
            foreach (var property in ItemProperties.Entries) copy.ItemProperties.Add(property.Name, property.Type).Value = property.Value;
            copy.EntryID = _application.Session.Register(copy);
            if (Parent is Folder folder) copy.PlaceIn(folder);
            return copy;
        }

        /// <summary>Moves the item to the folder and returns it (this stand-in keeps one object for the moved item).</summary>
        public object Move(OL.MAPIFolder DestFldr)
        {
            var folder = (Folder)DestFldr;
            PlaceIn(folder);
            // An item that already has an EntryID keeps it across moves; in Outlook a move can
            // give the item a new EntryID.
            if (EntryID == null) EntryID = folder.Session.Register(this);
            return this;
        }

        /// <summary>Moves the item to Deleted Items; deleting it there removes it for good.</summary>
        public void Delete()
        {
            var deletedItems = _application.Session.GetDefaultFolder(OL.OlDefaultFolders.olFolderDeletedItems);
            if (Parent != deletedItems)
            {
                Move(deletedItems);
                return;
            }

            deletedItems.Items.Entries.Remove(this);
            Parent = null;
            _application.Session.Forget(EntryID);
            EntryID = null;
        }

        private void PlaceIn(Folder folder)
        {
            (Parent as Folder)?.Items.Entries.Remove(this);
            folder.Items.Entries.Add(this);
            Parent = folder;
        }

        internal void RaiseAttachmentAdd(OL.Attachment attachment) => _attachmentAdd?.Invoke(attachment);

        internal void RaiseAttachmentRemove(OL.Attachment attachment) => _attachmentRemove?.Invoke(attachment);

        internal void RaiseCustomPropertyChange(string name) => _customPropertyChange?.Invoke(name);
    }

    public class AppointmentItem : OL.AppointmentItem
    {
        public AppointmentItem()
        {
            // With no owning MailItem, setting a user property here raises no
            // CustomPropertyChange, whereas Outlook raises that event on appointments as well.
            ItemProperties = new PropertyList(null);
        }

        public string ConversationIndex { get; set; }
        public PropertyList ItemProperties { get; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public RecipientList Recipients { get; } = new RecipientList();
        public OL.Account SendUsingAccount { get; set; }

        OL.ItemProperties OL._AppointmentItem.ItemProperties => ItemProperties;
        OL.PropertyAccessor OL._AppointmentItem.PropertyAccessor => PropertyAccessor;
        OL.Recipients OL._AppointmentItem.Recipients => Recipients;
    }

    public class Attachment : OL.Attachment
    {
        private readonly AttachmentList _owner;
        private readonly byte[] _content;

        internal Attachment(AttachmentList owner, string fileName, byte[] content, OL.OlAttachmentType type, int position, string displayName, string pathName)
        {
            _owner = owner;
            _content = content;
            FileName = fileName;
            Type = type;
            Position = position;
            DisplayName = displayName;
            PathName = pathName;
        }

        public string DisplayName { get; set; }
        public string FileName { get; }
        public string PathName { get; }
        public int Position { get; set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public int Size => _content.Length;
        public OL.OlAttachmentType Type { get; }

        OL.PropertyAccessor OL.Attachment.PropertyAccessor => PropertyAccessor;

        public void Delete() => _owner.Remove(this);

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, _content);

        internal Attachment CopyTo(AttachmentList owner) =>
            new Attachment(owner, FileName, _content, Type, Position, DisplayName, PathName);
    }

    public class AttachmentList : OneBasedList<Attachment>, OL.Attachments
    {
        private readonly MailItem _owner;

        internal AttachmentList(MailItem owner)
        {
            _owner = owner;
        }

        public OL.Attachment this[object Index] => At(Index);

        /// <summary>Attaches a file (its bytes are read now); a link (olWebAttachment) keeps the path and has no content.</summary>
        public OL.Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Outlook's Attachments.Add also accepts an Outlook item as Source and embeds it; here
            // anything but a path string throws COMException.
            var path = Source as string ?? throw new COMException("The stand-in attaches files by path only.");
            var type = Given(Type) ? (OL.OlAttachmentType)Convert.ToInt32(Type) : OL.OlAttachmentType.olByValue;
            var isLink = type == OL.OlAttachmentType.olWebAttachment;
            var fileName = System.IO.Path.GetFileName(path);
            var displayName = Given(DisplayName) && !string.IsNullOrEmpty((string)DisplayName) ? (string)DisplayName : fileName;
            return Append(new Attachment(this, fileName, isLink ? new byte[0] : File.ReadAllBytes(path), type,
                Given(Position) ? Convert.ToInt32(Position) : 0, displayName, isLink ? path : null));
        }

        public void Remove(int Index) => Remove(At(Index));

        internal void Remove(Attachment attachment)
        {
            if (Entries.Remove(attachment)) _owner.RaiseAttachmentRemove(attachment);
        }

        internal void Copy(Attachment attachment) => Entries.Add(attachment.CopyTo(this));

        private OL.Attachment Append(Attachment attachment)
        {
            Entries.Add(attachment);
            _owner.RaiseAttachmentAdd(attachment);
            return attachment;
        }
    }

    public class Recipient : OL.Recipient
    {
        public Recipient(string name, OL.AddressEntry addressEntry = null)
        {
            Name = name;
            AddressEntry = addressEntry;
        }

        public string Name { get; }
        public OL.AddressEntry AddressEntry { get; private set; }
        public string Address => AddressEntry?.Address;
        public int Type { get; set; } = (int)OL.OlMailRecipientType.olTo;

        /// <summary>A name that is an SMTP address resolves to an SMTP entry; other names stay unresolved.</summary>
        public bool Resolve()
        {
            if (AddressEntry == null && Name != null && Name.Contains("@"))
                AddressEntry = new AddressEntry(Name, Name.Trim(), "SMTP");
            return AddressEntry != null;
        }
    }

    public class RecipientList : OneBasedList<Recipient>, OL.Recipients
    {
        public OL.Recipient this[object Index] => At(Index);

        public OL.Recipient Add(string Name) => Add(new Recipient(Name));

        public OL.Recipient Add(Recipient recipient)
        {
            Entries.Add(recipient);
            return recipient;
        }

        public void Remove(int Index) => Entries.Remove(At(Index));

        public bool ResolveAll() => Entries.Aggregate(true, (all, r) => r.Resolve() && all);

        internal string Names(OL.OlMailRecipientType type) =>
            string.Join("; ", Entries.Where(r => r.Type == (int)type).Select(r => r.Name));

        internal void Replace(OL.OlMailRecipientType type, string names)
        {
            Entries.RemoveAll(r => r.Type == (int)type);
            foreach (var name in (names ?? "").Split(';').Select(n => n.Trim()).Where(n => n.Length > 0))
                Add(new Recipient(name) { Type = (int)type });
        }
    }

    public class AddressEntry : OL.AddressEntry
    {
        public AddressEntry(string name, string address, string type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        public string Address { get; }
        public string Name { get; }
        public string Type { get; }

        public virtual OL.ExchangeUser GetExchangeUser() => null;
    }

    /// <summary>An Exchange ("EX") entry: Address is the Exchange address, PrimarySmtpAddress the SMTP one.</summary>
    public class ExchangeUser : AddressEntry, OL.ExchangeUser
    {
        public ExchangeUser(string name, string exchangeAddress, string primarySmtpAddress)
            : base(name, exchangeAddress, "EX")
        {
            PrimarySmtpAddress = primarySmtpAddress;
        }

        public string PrimarySmtpAddress { get; }

        public override OL.ExchangeUser GetExchangeUser() => this;
    }

    public class Account : OL.Account
    {
        public Account(string smtpAddress)
        {
            SmtpAddress = smtpAddress;
        }

        public string SmtpAddress { get; }
        public OL.OlAccountType AccountType { get; set; }
        public Store DeliveryStore { get; set; } = new Store();

        OL.Store OL._Account.DeliveryStore => DeliveryStore;
    }

    public class AccountList : OneBasedList<Account>, OL.Accounts
    {
        public OL.Account this[object Index] => At(Index);

        public void Add(Account account) => Entries.Add(account);
    }

    public class Category : OL.Category
    {
        internal Category(string name, object color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; }
        public object Color { get; }
    }

    public class CategoryList : OneBasedList<Category>, OL.Categories
    {
        /// <summary>
        /// As with folders, a category name as Index throws FormatException here; Outlook's
        /// Categories also accepts a name.
        /// </summary>
        public OL.Category this[object Index] => At(Index);

        public void Remove(object Index) => Entries.Remove(At(Index));

        /// <summary>Adds the category, or returns the one of that name already there.</summary>
        public OL.Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            var category = Entries.FirstOrDefault(c => string.Equals(c.Name, Name, StringComparison.OrdinalIgnoreCase));
            if (category == null) Entries.Add(category = new Category(Name, Color));
            return category;
        }
    }

    /// <summary>A user property; a new value raises the item's CustomPropertyChange.</summary>
    public class ItemProperty : OL.UserProperty
    {
        private readonly MailItem _owner;
        private object _value;

        internal ItemProperty(MailItem owner, string name, OL.OlUserPropertyType type)
        {
            _owner = owner;
            Name = name;
            Type = type;
            _value = type == OL.OlUserPropertyType.olYesNo ? (object)false : "";
        }

        public string Name { get; }
        public OL.OlUserPropertyType Type { get; }

        public object Value
        {
            get => _value;
            set
            {
                _value = value;
                _owner?.RaiseCustomPropertyChange(Name);
            }
        }
    }

    /// <summary>An item's user properties, by name (null when absent) or 1-based position; serves as ItemProperties and UserProperties.</summary>
    public class PropertyList : OneBasedList<ItemProperty>, OL.ItemProperties, OL.UserProperties
    {
        private readonly MailItem _owner;

        internal PropertyList(MailItem owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Only user properties added through Add are found; Outlook's ItemProperties also lists
        /// the item's built-in properties such as Subject, which give null here.
        /// </summary>
        public ItemProperty this[object Index] =>
            Index is string name ? Entries.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) : At(Index);

        /// <summary>Adds the property, or returns the one of that name already there.</summary>
        public ItemProperty Add(string Name, OL.OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = this[Name];
            if (property == null) Entries.Add(property = new ItemProperty(_owner, Name, Type));
            return property;
        }

        OL.ItemProperty OL.ItemProperties.this[object Index] => this[Index];
        OL.UserProperty OL.UserProperties.this[object Index] => this[Index];
        OL.ItemProperty OL.ItemProperties.Add(string Name, OL.OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat) => Add(Name, Type);
        OL.UserProperty OL.UserProperties.Add(string Name, OL.OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat) => Add(Name, Type);
    }

    public class Explorer : OL.Explorer
    {
        public Explorer(string caption)
        {
            Caption = caption;
        }

        internal ExplorerList List { get; set; }
        public object ActiveInlineResponse { get; private set; }
        public string Caption { get; set; }
        public SelectionList Selection { get; } = new SelectionList();

        OL.Selection OL._Explorer.Selection => Selection;

        public event OL.ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event OL.ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        public event OL.ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
        public event OL.ExplorerEvents_10_CloseEventHandler Close;
        public event OL.ExplorerEvents_10_ActivateEventHandler Activate;
        public event OL.ExplorerEvents_10_DeactivateEventHandler Deactivate;

        /// <summary>Host side: the user selects items in the list.</summary>
        public void Select(params object[] items)
        {
            Selection.Entries.Clear();
            Selection.Entries.AddRange(items);
            SelectionChange?.Invoke();
        }

        /// <summary>Host side: the user starts or ends an inline response in the reading pane.</summary>
        public void StartInlineResponse(object item)
        {
            ActiveInlineResponse = item;
            InlineResponse?.Invoke(item);
        }

        public void EndInlineResponse()
        {
            ActiveInlineResponse = null;
            InlineResponseClose?.Invoke();
        }

        public void RaiseActivate()
        {
            List?.MoveToEnd(this);
            Activate?.Invoke();
        }

        public void RaiseDeactivate() => Deactivate?.Invoke();

        public void RaiseClose()
        {
            Close?.Invoke();
            List?.Entries.Remove(this);
        }
    }

    public class Inspector : OL.Inspector
    {
        private readonly Application _application;
        private OL.InspectorEvents_10_ActivateEventHandler _activate;

        public Inspector(Application application, object currentItem, string caption)
        {
            _application = application;
            CurrentItem = currentItem;
            Caption = caption;
        }

        public object CurrentItem { get; }
        public string Caption { get; set; }

        public event OL.InspectorEvents_10_CloseEventHandler Close;
        public event OL.InspectorEvents_10_DeactivateEventHandler Deactivate;

        event OL.InspectorEvents_10_ActivateEventHandler OL.InspectorEvents_10_Event.Activate { add => _activate += value; remove => _activate -= value; }

        /// <summary>Brings the window to the front: it becomes the active inspector and Activate is raised.</summary>
        public void Activate()
        {
            _application.Inspectors.MoveToEnd(this);
            _activate?.Invoke();
        }

        public void RaiseDeactivate() => Deactivate?.Invoke();

        public void RaiseClose()
        {
            Close?.Invoke();
            _application.Inspectors.Entries.Remove(this);
        }
    }

    public class ExplorerList : OneBasedList<Explorer>, OL.Explorers
    {
        public event OL.ExplorersEvents_NewExplorerEventHandler NewExplorer;

        /// <summary>Host side: a new explorer window opens (NewExplorer); it becomes the active one.</summary>
        public void Add(Explorer explorer)
        {
            explorer.List = this;
            Entries.Add(explorer);
            NewExplorer?.Invoke(explorer);
        }

        internal void MoveToEnd(Explorer explorer)
        {
            if (Entries.Remove(explorer)) Entries.Add(explorer);
        }
    }

    public class InspectorList : OneBasedList<Inspector>, OL.Inspectors
    {
        public event OL.InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>An inspector window opens (NewInspector); it becomes the active one.</summary>
        public void Add(Inspector inspector)
        {
            Entries.Add(inspector);
            NewInspector?.Invoke(inspector);
        }

        internal void MoveToEnd(Inspector inspector)
        {
            if (Entries.Remove(inspector)) Entries.Add(inspector);
        }
    }

    public class SelectionList : OneBasedList<object>, OL.Selection
    {
        public object this[object Index] => At(Index);
    }

    /// <summary>A ribbon control as the host hands it to a callback: the window it sits in, its id and tag.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context = null, string tag = null)
        {
            Id = id;
            Context = context;
            Tag = tag;
        }

        public object Context { get; }
        public string Id { get; }
        public string Tag { get; }
    }

    /// <summary>The loaded ribbon; counts the add-in's invalidations.</summary>
    public class RibbonUI : IRibbonUI
    {
        public int InvalidateCount { get; private set; }

        /// <summary>
        /// Only the count grows; Office would call the add-in's get callbacks again for the
        /// ribbon's controls after Invalidate.
        /// </summary>
        public void Invalidate() => InvalidateCount++;
    }

    public class ComAddIn : COMAddIn
    {
        public ComAddIn(string progId, string description, bool connect)
        {
            ProgId = progId;
            Description = description;
            Connect = connect;
        }

        /// <summary>
        /// Setting Connect only stores the value, where in Office it loads or unloads the add-in.
        /// </summary>
        public bool Connect { get; set; }
        public string Description { get; set; }
        public string ProgId { get; }
    }

    public class ComAddInList : List<COMAddIn>, COMAddIns
    {
    }
}
