namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1
{
    using System;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using Obrabex.Common.Diagnostics;

    /// <summary>
    ///   Flags to control how security question answers are normalized.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    [Flags]
    public enum AnswerNormalizations {
        /// <remarks/>
        None=1,

        /// <remarks/>
        IgnoreCase=2,

        /// <remarks/>
        IgnoreWhitespace=4,

        /// <remarks/>
        IgnoreNonAlpha=8,

        // Names used by other callers for the same normalizations.
        [System.Xml.Serialization.XmlIgnoreAttribute()] UpperCase=IgnoreCase,
        [System.Xml.Serialization.XmlIgnoreAttribute()] RemoveSpaces=IgnoreWhitespace,
        [System.Xml.Serialization.XmlIgnoreAttribute()] RemovePunctuation=IgnoreNonAlpha,
    }

    /// <summary>
    /// Options for updating package status.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    [Flags]
    public enum CanUpdateOptions {
        /// <remarks/>
        None = 1,

        /// <remarks/>
        Status = 2,

        /// <remarks/>
        Properties = 4,

        /// <remarks/>
        All = 8,
    }

    /// <summary>
    /// Options for captcha image format.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public enum CaptchaImageFormat
    {
        /// <remarks/>
        Default,
        /// <remarks/>
        Bmp,
        /// <remarks/>
        Jpg,
        /// <remarks/>
        Wav
    }

    /// <summary>
    ///   Digital Envelope hash algorithms.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/clientpolicies/1")]
    [Flags]
    internal enum DEMHashAlgorithms__Ignore {
        /// <remarks/>
        None=1,

        /// <remarks/>
        Sha1=2,

        /// <remarks/>
        Sha256=4,

        /// <remarks/>
        Sha512=8,

        /// <remarks/>
        Md5=16,
    }

    /// <summary>
    ///   Digital Envelope type.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/clientpolicies/1")]
    internal enum DEMType__Ignore {
        /// <remarks/>
        Unknown=0,

        /// <remarks/>
        PlainTextCD=1,

        /// <remarks/>
        EncryptedCD=2,

        /// <remarks/>
        FileContainer=3,

        /// <remarks/>
        ServerUploadLocal=4,

        /// <remarks/>
        EmailAttachment=5,

        /// <remarks/>
        EmailPlainText=6,

        /// <remarks/>
        ServerUpload=7,

        /// <remarks/>
        EmailBody=8,

        /// Workspace
        /// <remarks/>
        Workspace = 9,

        /// <remarks/>
        Transfer =10,
    }

    /// <summary>
    ///   Flags that control what media information is returned by IsKnownMedia.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    [Flags]
    public enum IsKnownMediaFlags {
        /// <remarks/>
        None=1,
    }

    /// <summary>
    ///   Special flags to interpret the informationRequest structure.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    [Flags]
    public enum MediaFlags {
        /// <remarks/>
        None=1,

        /// <remarks/>
        IsPersonal=2,

        /// <remarks/>
        HasFileInfo=4,

        /// <remarks/>
        HasSummary=8,

        /// <remarks/>
        PostRulesExecuted=16,

        /// <remarks/>
        HasOfflineData=32,

        /// <remarks/>
        OfflineDataReleased=64,
    }

    /// <summary>
    /// Flags that specify which media infomation is required on search.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    [Flags]
    public enum MediaInfoComponents {
        ContentsMediaLabel = 0x00000001,
        ContentsSummary = 0x00000002,
        ContentsFileInfo = 0x00000004,
        Receipts = 0x00000008,
        PendingAccessRequests = 0x00000010,
        ContentsStatistics = 0x00000020,
        ContentsHashes = 0x00000040,
        RecipientAccessCodes = 0x00000080,
        AccessGrantedEvents = 0x00000100,
        AccessDeniedEvents = 0x00000200,
        OtherEvents = 0x00000400,
        CompleteHistory = 0x00000800,
        All = 0x00001000,
        Decrypted = 0x00002000,
        ClassificationPolicy = 0x00004000,
        ContentsOfflineData = 0x00008000,
        CanUpdate = 0x00010000,
        None = 0x00020000,
        Default = 0x00040000,
        // Names used by other callers for the same components.
        [XmlIgnore] Contents = ContentsMediaLabel | ContentsSummary | ContentsFileInfo,
        [XmlIgnore] MEDIA_INFO_CORE = Default,
        [XmlIgnore] MEDIA_INFO_RECIPIENTS = RecipientAccessCodes,
        [XmlIgnore] MEDIA_INFO_RECEIPTS = Receipts,
        [XmlIgnore] MEDIA_INFO_CLASSIFICATION_POLICY = ClassificationPolicy,
    }

    /// <summary>
    /// Flags that may be provided to Search.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    [Flags]
    public enum MediaSearchFlags
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0x00000001,

        /// <summary>
        /// Don't return any results, just the number of matches.
        /// </summary>
        NoResults = 0x00000002,

        /// <summary>
        /// Return all metches, up to the limit, don't artificially trim results.
        /// </summary>
        NoTrimming = 0x00000004,
        
        
        /// <summary>
        /// Also return packages (Eg. pending status) packages that are not owned by the user, but that
        /// are within org scope.
        /// </summary>
        Organizational = 0x00000008,

        /// <summary>
        /// Also return group owned packages (instead of just the ones user has access to by virtue of membership)
        /// </summary>
        IncludeGroups = 0x00000010,
        
        /// <summary>
        /// If set this request is for delegated to access package
        /// </summary>
        PrivilegedPackageAccess = 0x00000020,

        IgnoreAliases = 0x00000040,

        SearchAllQuarantined = 0x00000080,
    }

    /// <summary>
    /// Result status of media search.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public enum MediaSearchResultStatus
    {
        /// <summary>
        /// Nothing found matching user's criteria.
        /// </summary>
        NotFound,

        /// <summary>
        /// Result found.
        /// </summary>
        ResultFound,

        /// <summary>
        /// Result found, but trimmed. You can increase trimmed fields selection parameters to retrieve them all.
        /// </summary>
        ResultTruncated
    }

    /// <summary>
    /// Media status.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum MediaStatus {
        /// <remarks/>
        None=0,

        /// <remarks/>
        Registered=1,

        /// <remarks/>
        WaitingApproval=2,

        /// <remarks/>
        Active=3,

        /// <remarks/>
        Expired=4,

        /// <remarks/>
        Revoked=5,

        /// <remarks/>
        NotYetValid=6,

        // Package task states shown by the viewer next to the server states.
        Pending=7,
        Submitted=8,
        Completed=9,
    }

    /// <summary>
    /// Which kind of policies to get.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public enum PolicyStorageType
    {
        /// <summary>
        /// Get user policies
        /// </summary>
        User,
        /// <summary>
        /// Get computer policies.
        /// </summary>
        Computer
    }

    /// <summary>
    /// A type of a service that a user might want to be redirected to.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public enum ServiceType
    {
        /// <summary>
        /// Get the admin ui for the account.
        /// </summary>
        AdminUiUrl = 0,
        /// <summary>
        /// Get the web access portal.
        /// </summary>
        WebAccessUrl = 1,
        /// <summary>
        /// Get the change password url.
        /// </summary>
        ChangePasswordUrl = 2,
        /// <summary>
        /// Get media properties for a media.
        /// </summary>
        MediaPropertiesUrl = 3,
        /// <summary>
        /// Get media library for a media.
        /// </summary>
        MediaLibraryUrl = 4,
        /// <summary>
        /// Get web reply service url.
        /// </summary>
        WebReplyService = 5,
        /// <summary>
        /// Get web access compose url for composing a new email without sending a package.
        /// </summary>
        WebAccessCompose = 6,

        /// <summary>
        /// Get web access password reset url.
        /// </summary>
        PasswordResetUrl = 7,

        Sender = 8
    }

    /// <summary>
    /// Determines how SSO (SAML based) is applied at login or after. 
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum SsoPreference
    {
        /// <remarks/>
        Default = 0,

        /// <remarks/>
        PasswordOnly = 1,

        /// <remarks/>
        SsoOnly = 2,

        /// <remarks/>
        SsoConfirm = 3,
    }

    /// <summary>
    /// Account modification flags.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    [Flags]
    public enum UpdateAccountFlags {
        /// <remarks/>
        None=0x01,

        /// <remarks/>
        ChangeProperties=0x02,

        /// <remarks/>
        ChangeEmail=0x04,

        /// <remarks/>
        ChangeUserPrincipalName=0x08,

        /// <remarks/>
        ChangeEmailNotificationFlags=0x10,

        /// <remarks/>
        ChangeSignInMethods=0x20
    }

    /// <summary>
    /// User account types.
    /// </summary>
    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public enum UserAccountType
    {
        /// <remarks/>
        Managed,
        /// <remarks/>
        Unmanaged,
        /// <remarks/>
        UnmanagedRestricted
    }
}
