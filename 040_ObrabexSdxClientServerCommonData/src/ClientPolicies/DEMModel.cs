using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    /// <summary>
    /// Digital envelope type (joined from the SOAP proxy's copy; wire values 0-10 unchanged).
    /// Each mechanism is one value: the SOAP proxy's name is written and read on the wire, and the other names
    /// the parts use for the same mechanism are [XmlIgnore] aliases of it (None is Unknown: both mean "no type").
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/clientpolicies/1")]
    public enum DEMType
    {
        Unknown = 0,
        [XmlIgnore] None = 0,
        PlainTextCD = 1,
        EncryptedCD = 2,
        // File_DEMConfiguration; 053 packages it with FilePackager (compressed, unlike FilesNoCompress).
        FileContainer = 3,
        [XmlIgnore] FilesCompress = 3,
        ServerUploadLocal = 4,
        // Email_DEMConfiguration; EmailAttachmentPackager (036 as AttachmentOverEmail); 051's size check and the gateway as WithAttachment/AttachmentOnly.
        EmailAttachment = 5,
        [XmlIgnore] AttachmentOverEmail = 5,
        [XmlIgnore] WithAttachment = 5,
        [XmlIgnore] AttachmentOnly = 5,
        // EmailPlainText_DEMConfiguration; PlainTextEmailPackager (036 as PlainText, 053 as PlainTextEmailPackage);
        // 051's plain-text route as LftPlainText, its gateway plain-text completor as EmailEncryption.
        EmailPlainText = 6,
        [XmlIgnore] PlainText = 6,
        [XmlIgnore] PlainTextEmailPackage = 6,
        [XmlIgnore] LftPlainText = 6,
        [XmlIgnore] EmailEncryption = 6,
        // ServerUpload_DEMConfiguration; UploadPackager (053 as WebUploadCompress); 051's large file transfer route as LargeFileTransfer/Lft.
        ServerUpload = 7,
        [XmlIgnore] WebUploadCompress = 7,
        [XmlIgnore] LargeFileTransfer = 7,
        [XmlIgnore] Lft = 7,
        // EmailBody_DEMConfiguration; 036's email body package as SwitchPrivate; 051's size check and the gateway as Standard/BodyAndAttachment.
        EmailBody = 8,
        [XmlIgnore] SwitchPrivate = 8,
        [XmlIgnore] Standard = 8,
        [XmlIgnore] BodyAndAttachment = 8,
        Workspace = 9,
        Transfer = 10,
        CaseManagement = 11,
        Automatic = 12,
        SendOnly = 19,
        OutlookPreview = 20,
        Unavailable = 21,
        ComputerNamespace = 22,
        ClientExtraction = 26,
        DEMPreset = 27,
        FTPClientCompress = 29,
        FilesNoCompress = 31,
    }

    /// <summary>Actions of a DEM rule; SetDescription/SetTooltip sit on 0x40/0x80 (see DEMRule.ToString).</summary>
    [Flags]
    public enum DEMRuleAction
    {
        Ignore = 0,
        Enable = 0x1,
        Disable = 0x2,
        Recommend = 0x4,
        ClearRecommend = 0x8,
        Select = 0x10,
        SkipWizard = 0x20,
        SetDescription = 0x40,
        SetTooltip = 0x80,
        SetLabel = 0x100,
        Hide = 0x200,
        SetMessage = 0x400,
        DeleteTag = 0x800,
        SetTag = 0x1000,
        RequestTag = 0x2000,
        RequestLabel = 0x4000,
        AddRecipients = 0x8000,
        Stop = 0x10000,
    }

    public enum DEMApplication
    {
        Unknown = 0,
        // One application under three names: 036 packages mail as Email, 053 asks for EmailClient, 027 and 051 for Outlook.
        Email = 1,
        [XmlIgnore] EmailClient = 1,
        [XmlIgnore] Outlook = 1,
        SDX = 4,
        Edit = 5,
        SDX2 = 6,
    }

    public enum DEMProduct
    {
        Default = 0,
        Gateway = 1,
        RbpGateway = 2,
        SWCmd = 3,
        WebAccess = 4,
        WsAgent = 5,
    }

    [Flags]
    public enum EnvironmentFlags
    {
        None = 0,
        AllOptical = 0x1,
        ReferenceDownloadCritical = 0x2,
        RBPFailOpen = 0x4,
        DlpTimeout = 0x8,
        DlpConnectionFault = 0x10,
        ContainsDlpFalsePositiveHashes = 0x20,
        RecipientExpansionFailed = 0x40,
        RecipientExpansionTimeout = 0x80,
        LargeFileAttachment = 0x100,
    }

    [Flags]
    public enum ScoreCalculationOptions
    {
        NoOverride = 0,
        AllowCached = 0x1,
        CachedOnly = 0x2,
        ReferenceDownloadCritical = 0x4,
        AttachmentsAfterEncrypt = 0x8,
        HashRecommendations = 0x10,
        ClassificationCaptures = 0x20,
        Preventions = 0x40,
        All = AllowCached | ReferenceDownloadCritical | AttachmentsAfterEncrypt | HashRecommendations | ClassificationCaptures | Preventions,
    }

    [Flags]
    public enum ScoreFileListOptions
    {
        None = 0,
        ExpandArchives = 1,
    }

    /// <summary>Values of ScoreOptions.Classification (an int on the wire).</summary>
    public static class ScoreClassification
    {
        public const int Default = 0;
        public const int Plaintext = 1;
        public const int Securityclassification = 2;
    }

    [Flags]
    public enum GetDecryptedHeaderOptions
    {
        None = 0,
        AttachmentOnly = 0x1,
        IntegrityVerified = 0x2,
        Html = 0x4,
        HTML = Html,
        IsAttachment = AttachmentOnly,
        IntegrityCheckPassed = IntegrityVerified,
        IntegrityChecked = 0x8,
        DataFile = 0x10,
        HashedCopyOfMessageBody = 0x20,
        IsSafeSenderFile = 0x40,
        MultipleRecipients = 0x80,
    }

    [Flags]
    public enum RbpAuditOptions
    {
        None = 0,
        Targets = 0x1,
        Subject = 0x2,
        SubjectHash = 0x4,
        UploadActivityLogs = 0x8,
        RbpDataEvents = 0x10,
        SessionManagement = 0x20,
        Active = 0x40,
    }

    /// <summary>Values of the ForceGatewayMode setting.</summary>
    public enum GatewayMode
    {
        Automatic = 0,
        AllEmail = 1,
        SecureMailOnly = 2,
        ForceOff = 3,
    }

    /// <summary>Digital envelope hash algorithms (joined from the SOAP proxy's copy; wire values unchanged).</summary>
    [Serializable]
    [Flags]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/clientpolicies/1")]
    public enum DEMHashAlgorithms
    {
        None = 1,
        Sha1 = 2,
        Sha256 = 4,
        Sha512 = 8,
        Md5 = 16,
        [XmlIgnore] SHA1 = Sha1,
        [XmlIgnore] SHA256 = Sha256,
        [XmlIgnore] SHA512 = Sha512,
        [XmlIgnore] MD5 = Md5,
    }

    /// <summary>Offline access settings of a mechanism; its presence enables offline data in packages.</summary>
    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class DEMOffline
    {
    }

    public enum UploadProtocol
    {
        Unknown = 0,
        Http,
        Https,
        Ftp,
        Ftps,
        Ftpes,
        Sftp,
        Multipart,
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class NameValue
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class CategoryName
    {
        [XmlAttribute("category")]
        public string Category;
        [XmlAttribute("value")]
        public string Value;
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class RequestTagOption
    {
        public string Answer;
        public string Title;
        public string Subtitle;
        public byte[] Icon;
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class DEMText
    {
        [XmlAttribute("id")]
        public string TextId;
        public string Text;
        public string TextHtml;
        public string SubjectTemplate;
        public string Header;
        public string HeaderHtml;
        public string Footer;
        public string FooterHtml;
        public string AddBcc;
        public bool IsAddBccInCustomerDomain;
        public string DcStyle;
        public string DcHeaderStyle;
        public string DcFooterStyle;
        public string DcWatermarkStyle;
        public string DcHeaderTemplate;
        public string DcFooterTemplate;
        public string DcWatermarkTemplate;

        /// <summary>True when the subject or a message text uses the [[SHA1GUID]] placeholder.</summary>
        [XmlIgnore]
        public bool ContainsSHA1Guid => new[] { SubjectTemplate, Text, TextHtml }.Any(x => x != null && x.IndexOf("[[SHA1GUID]]", StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>The first 16 bytes of a SHA-1 hash as a GUID string.</summary>
        public static string ToSHA1Guid(byte[] sha1)
        {
            var b = new byte[16];
            Array.Copy(sha1, b, Math.Min(16, sha1.Length));
            return new Guid(b).ToString();
        }
    }

    /// <summary>XML base of the mechanism-specific configurations.</summary>
    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    [XmlInclude(typeof(Email_DEMConfiguration)), XmlInclude(typeof(EmailBody_DEMConfiguration)), XmlInclude(typeof(EmailPlainText_DEMConfiguration)),
     XmlInclude(typeof(PlainTextCD_DEMConfiguration)), XmlInclude(typeof(EncryptedCD_DEMConfiguration)), XmlInclude(typeof(File_DEMConfiguration)),
     XmlInclude(typeof(ServerUploadLocal_DEMConfiguration)), XmlInclude(typeof(ServerUpload_DEMConfiguration))]
    public abstract class DEMConfiguration
    {
        public bool IsMediasetUploadEnabled;
        public bool IncludeRecipientHeaders;
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class DataExchangeMechanism
    {
        [XmlAttribute("id")]
        public string Id;
        public string Name;
        public string TextId;
        public DEMType Type;
        public string Description;
        public string Tooltip;
        /// <summary>Largest package size in bytes; 0 or below means no limit.</summary>
        public long MaxDataLength;
        public DEMConfiguration Configuration;
        public byte[] IconImage;
        public DEMHashAlgorithms HashAlgorithms = DEMHashAlgorithms.None;
        /// <summary>Cipher name or number; kept as text because the enum repeats names and values.</summary>
        [XmlElement("EncryptionAlgorithm")]
        public string EncryptionAlgorithmName;
        public DEMOffline Offline;

        [XmlIgnore]
        public bool IsPlaintext => Type == DEMType.PlainTextCD || Type == DEMType.EmailPlainText || Type == DEMType.LftPlainText
                                   || Type == DEMType.PlainText || Type == DEMType.PlainTextEmailPackage;

        /// <summary>The policy's cipher; Auto means AES-256 CBC.</summary>
        public EncryptionAlgorithm GetEncryptionAlgorithm() =>
            Enum.TryParse(EncryptionAlgorithmName, true, out EncryptionAlgorithm a) && a != EncryptionAlgorithm.Auto ? a : EncryptionAlgorithm.Aes256Cbc;

        public EncryptionAlgorithmId GetContainerEncryptionAlgorithm() => (EncryptionAlgorithmId)(int)GetEncryptionAlgorithm();

        private static readonly string[] s_compressedExtensions = { ".zip", ".7z", ".rar", ".gz", ".jpg", ".jpeg", ".png", ".mp3", ".mp4", ".docx", ".xlsx", ".pptx" };

        /// <summary>No compression for the no-compress mechanism, empty files and already compressed formats; GZip otherwise.</summary>
        public CompressionAlgorithmId GetCompressionAlgorithm(string fileName, long length)
        {
            if (Type == DEMType.FilesNoCompress || length <= 0
                || s_compressedExtensions.Contains(Path.GetExtension(fileName ?? string.Empty), StringComparer.OrdinalIgnoreCase))
                return CompressionAlgorithmId.Uncompressed;
            return CompressionAlgorithmId.GZip;
        }

        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(DataExchangeMechanism));

        /// <summary>Copies through XML, so the configuration is copied too.</summary>
        public DataExchangeMechanism DeepCopy()
        {
            using (var ms = new MemoryStream())
            {
                s_serializer.Serialize(ms, this);
                ms.Position = 0;
                return (DataExchangeMechanism)s_serializer.Deserialize(ms);
            }
        }

        public override string ToString() => $"{Id} '{Name}' ({Type})";
    }

    /// <summary>The DEM options for one message: one element per mechanism plus what the rules set.</summary>
    [Serializable]
    public class ActiveDEMInfo : List<ActiveDEMElement>
    {
        public ActiveDEMInfo() { }

        public ActiveDEMInfo(IEnumerable<ActiveDEMElement> elements, IEnumerable<KeyValuePair<string, string>> categoryNames)
            : base(elements ?? Enumerable.Empty<ActiveDEMElement>())
        {
            if (categoryNames != null)
                CategoryNames = categoryNames.GroupBy(x => x.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(x => x.Key, x => x.Last().Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Index of the selected element, or -1; setting it selects only that element.</summary>
        public int SelectedIndex
        {
            get => FindIndex(x => x.Selected);
            set
            {
                for (int i = 0; i < Count; i++)
                    this[i].Selected = i == value;
            }
        }

        public ActiveDEMElement SelectedItem
        {
            get { var i = SelectedIndex; return i < 0 ? null : this[i]; }
            set => SelectedIndex = IndexOf(value);
        }

        public bool SkipWizard;
        public string SkipId;
        public string StopRuleId;
        public string[] Tags;
        public string[] Keywords;
        public CapturedMatch[] CapturedMatches;
        public CapturedMatch[] CapturedMatchesHash;
        public IReadOnlyDictionary<string, string> CategoryNames;
        public string MessageText;
        public string SecurityLabelId;
        public string[] AddRecipients;
        public RequestTagDetails RequestTag;
        public RequestSecurityLabelDetails RequestSecurityLabel;

        /// <summary>The display name a rule gave the category, or null.</summary>
        public string GetCategoryName(string category)
        {
            string value = null;
            if (category != null)
                CategoryNames?.TryGetValue(category, out value);
            return value;
        }
    }

    /// <summary>Facts of a message that the DEM rules are evaluated against.</summary>
    public class DEMSelectionParameters
    {
        public delegate string GetOriginalLocationCallback(IFileNode file);

        public DEMApplication Application { get; set; }
        public DEMProduct Product { get; set; }
        public string DemIdHint { get; set; }
        public string Subject { get; set; }
        public string EmailBody { get; set; }
        public string From { get; set; }
        public string Sender { get; set; }
        public string[] Recipients { get; set; }
        public string[] ExpandedRecipients { get; set; }
        /// <summary>Group name to members; a null value means the lookup failed.</summary>
        public Dictionary<string, string[]> GroupMembers { get; set; }
        /// <summary>(address, group) to membership; null means unknown.</summary>
        public IDictionary<KeyValuePair<string, string>, bool?> MemberOf { get; set; }
        public string MimeHeaders { get; set; }
        public long Size { get; set; }
        public string[] TagList { get; set; }
        public string SecurityLabelId { get; set; }
        public bool HasRestrictions { get; set; }
        public EnvironmentFlags EnvironmentFlags { get; set; }
        public IScoreFileList FileList { get; set; }
        public IScoreCalculator ScoreCalculator { get; set; }
        public TemplateExpander TemplateExpander { get; set; }
        public Func<DataExchangeMechanism, bool> IsMechanismSupported { get; set; }
        public GetOriginalLocationCallback GetOriginalLocation { get; set; }
    }
}
