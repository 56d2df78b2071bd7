/*
 * XML-serializable data contracts, all in the cp/1 XML namespace. MediaInfo groups a package's
 * properties, contents and receipts, and the search result types return arrays of it.
 * MediaAccessInfo carries the media key as a Secret that is held protected, with a byte-array
 * property alone giving its wire form. Restriction converts between its three fields and a compact
 * text form.
 */
using System;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

// Data contracts of the cp/1 SOAP service, shaped from the members their callers use.
namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1
{
    /// <summary>
    /// XmlInclude lets the serializer read and write a UserRegistrationInfo wherever a
    /// UserAccountInfo is declared, marking it with xsi:type.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    [XmlInclude(typeof(UserRegistrationInfo))]
    public class UserAccountInfo
    {
        public Guid UserId { get; set; }
        public string UserPrincipalName { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string TelephoneNumber { get; set; }
        /// <summary>
        /// With IsNullable a null value is written as an element with xsi:nil instead of being left
        /// out; the other nullable times below follow the same rule.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public Guid? OrganizationId { get; set; }
        public string OrganizationCode { get; set; }
        public string OrganizationName { get; set; }
        public bool OrganizationNameVerified { get; set; }
        /// <summary>
        /// Roles is serialized as a wrapper element with one string child for each role; a null
        /// array writes no element.
        /// </summary>
        public string[] Roles { get; set; }
        public UserAccountType Type { get; set; }
        public string Country { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? AccountExpirationUtc { get; set; }
    }

    /// <summary>
    /// Adds no members. The serializer tells it apart from its base only by the XML type name.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class UserRegistrationInfo : UserAccountInfo
    {
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class CreatorInfoData
    {
        /// <summary>
        /// Holds the same creator fields as the matching fields of UserAccountInfo, but without
        /// ids, names split by part or roles.
        /// </summary>
        public string UserPrincipalName { get; set; }
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public string OrganizationName { get; set; }
        public bool OrganizationNameVerified { get; set; }
        public string OrganizationCode { get; set; }
        public string TelephoneNumber { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class RestrictionCommon
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public bool IsOptional { get; set; }
    }

    /// <summary>A media restriction; its text form is "Id[?][=Value]" ('?' marks an optional one).</summary>
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class Restriction : RestrictionCommon
    {
        public Restriction()
        {
        }

        /// <summary>
        /// Only the first '=' splits the text, and '?' counts only as the last character before it.
        /// For example "Region?=EU" gives eq 7, id "Region?", IsOptional true, Id "Region" and
        /// Value "EU". "a=b=c" gives Id "a" and Value "b=c". Text without '=' gives a null Value,
        /// and null text throws.
        /// </summary>
        public Restriction(string text)
        {
            var eq = text.IndexOf('=');
            var id = eq < 0 ? text : text.Substring(0, eq);
            IsOptional = id.EndsWith("?");
            Id = IsOptional ? id.Substring(0, id.Length - 1) : id;
            Value = eq < 0 ? null : text.Substring(eq + 1);
        }

        /// <summary>
        /// Rebuilds the text form, so parsing the result gives the same three fields. A null Value
        /// writes no '=', while an empty Value writes a trailing '='.
        /// </summary>
        public override string ToString() => Id + (IsOptional ? "?" : "") + (Value == null ? "" : "=" + Value);
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class RecipientInfo
    {
        public RecipientInfo()
        {
        }

        public RecipientInfo(string filter, string displayName)
        {
            Filter = filter;
            DisplayName = displayName;
        }

        public string Filter { get; set; }
        public string DisplayName { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class HashInfo
    {
        public DEMHashAlgorithms Algorithm { get; set; }
        /// <summary>
        /// The digest bytes go on the wire as base64 text.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] Value { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class UploadPart
    {
        /// <summary>
        /// Offset and Size describe a byte range in longs, so parts beyond 2 GB can be described.
        /// </summary>
        public long Offset { get; set; }
        public long Size { get; set; }
        [XmlElement(DataType = "base64Binary")]
        public byte[] Md5Value { get; set; }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty element.
    /// </summary>
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class FileInformation
    {
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaContents
    {
        public string DEMId { get; set; }
        public string MediaLabel { get; set; }
        public long MediaSize { get; set; }
        public int FilesCount { get; set; }
        public long TotalSize { get; set; }
        [XmlElement(DataType = "base64Binary")]
        public byte[] FileInfo { get; set; }
        public HashInfo[] HashInfo { get; set; }
        public HashInfo DirectoryHash { get; set; }
        public long UploadPartSize { get; set; }
        public string UploadUrl { get; set; }
        [XmlElement(DataType = "base64Binary")]
        public byte[] OfflineData { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaProperties
    {
        public string Description { get; set; }
        public string DownloadUrl { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? NotBeforeUtc { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? NotAfterUtc { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? BurningUtc { get; set; }
        public RecipientInfo[] RecipientList { get; set; }
        public Restriction[] RestrictionList { get; set; }
        public string SecurityLabelId { get; set; }
        public string SecurityLabelName { get; set; }
        public string[] TagList { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaInfo
    {
        /// <summary>
        /// Composes the registration data, Properties and Contents, and the per-recipient Receipts
        /// of one package.
        /// </summary>
        public MediaId Id { get; set; }
        public MediaStatus Status { get; set; }
        public string DEMId { get; set; }
        public DEMType DEMType { get; set; }
        public DateTime RegistrationUtc { get; set; }
        public MediaProperties Properties { get; set; }
        public MediaContents Contents { get; set; }
        public MediaReceipt[] Receipts { get; set; }
    }

    /// <summary>One recipient's access to a package: who opened it (and for whom), first and last time.</summary>
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaReceipt
    {
        public UserAccountInfo UserInfo { get; set; }
        public UserAccountInfo OnBehalfOf { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? FirstAccessUtc { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? LastAccessUtc { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaReplyInfo
    {
        public string WebAccessServiceUrl { get; set; }
        public string ReplyToken { get; set; }
        public Guid UserId { get; set; }
        public DateTime ExpirationUtc { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaAccessInfo
    {
        public MediaId Id { get; set; }
        /// <summary>The media key; sent on the wire as <see cref="xml_Key"/>.</summary>
        [XmlIgnore]
        public Secret Key { get => _key?.Secret; set => _key = value == null ? null : new SecretSerializerProtected(value); }
        /// <summary>Holds the key so that it crosses remoting (the tray's IClientServices.AccessPackage) protected for the user.</summary>
        private SecretSerializerProtected _key;
        [XmlElement("Key", DataType = "base64Binary")]
        public byte[] xml_Key
        {
            // Each read wraps the key again and serializes it with ProtectedMemory. Incoming bytes
            // are taken as the key bytes directly through Secret.FromByteArray.
            get => Key == null ? null : SecretSerializerXmlContext.ToBinary(new SecretSerializerProtected(Key), SecretProtection.ProtectedMemory);
            set => Key = value == null ? null : Secret.FromByteArray(value);
        }
        public MediaStatus Status { get; set; }
        public CreatorInfo CreatorInfo { get; set; }
        public UserAccountInfo UserInfo { get; set; }
        public string Description { get; set; }
        public int Sensitivity { get; set; }
        public string ClassificationDisplayName { get; set; }
        public Restriction[] RestrictionList { get; set; }
        public MediaReplyInfo ReplyInfo { get; set; }
        public DateTime RegistrationUtc { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? CacheUntilUtc { get; set; }
        public HashInfo DirectoryHash { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaSearchResult
    {
        public MediaSearchResultStatus Status { get; set; }
        /// <summary>
        /// TotalCount is a separate field, so it need not equal the length of Data.
        /// </summary>
        public int TotalCount { get; set; }
        public MediaInfo[] Data { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaSearchHistoryResult
    {
        public MediaSearchResultStatus Status { get; set; }
        public MediaInfo[] Data { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class MediaEncryptedKeys
    {
        /// <summary>
        /// The key-encryption key, sent as base64, that the WrappedKeyValue of each EncryptedKey
        /// depends on.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] KEK { get; set; }
        public EncryptedKey[] Keys { get; set; }
    }

    /// <summary>A pre-fetched media key, wrapped with the KEK of its MediaEncryptedKeys.</summary>
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class EncryptedKey
    {
        public string KeyId { get; set; }
        public int KeyType { get; set; }
        /// <summary>
        /// Each wrapped key carries its own expiry time.
        /// </summary>
        public DateTime NotAfterUtc { get; set; }
        [XmlElement(DataType = "base64Binary")]
        public byte[] WrappedKeyValue { get; set; }
    }

    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class TokenRequest
    {
        /// <summary>
        /// The kind of token requested is a free string; the server interprets it.
        /// </summary>
        public string TokenType { get; set; }
    }

    // Types of operations no caller outside this assembly reads; they carry no members yet.
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class TokenInfo { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class UserBriefDetails { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class DeviceInfo { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class AccountDeletionRequest { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class WebRequestInfo { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class SecurityQuestion { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class SecurityQuestionsVerificationResult { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class SiteInformation { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class PasswordPolicyInfo { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class InvitationDetails { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class CaptchaInfo { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class CaptchaInput { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class ActivationInfo { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class ActivationParameters { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class SubordinateAccountSearchResult { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class AsRecipientInfo { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class ResolutionOption { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class FederatedExtraData { }
    [Serializable, XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")] public class SignatureData { }
}
