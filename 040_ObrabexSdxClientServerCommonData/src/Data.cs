using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;

using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CommonData.Web;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Constant definitions for SDX namespaces.
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// SOAP 1.1 namespace.
        /// </summary>
        public const string soap11 = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// SOAP 1.2 namespace.
        /// </summary>
        public const string soap12 = "http://www.w3.org/2003/05/soap-envelope";

        /// <summary>
        /// WS-Security Utility namespace.
        /// </summary>
        public const string wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        /// <summary>
        /// WS-Security SecExt namespace
        /// </summary>
        public const string wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        /// <summary>
        /// WS-Security SecExt v1.1 namespace
        /// </summary>
        public const string wsse11 = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";

        /// <summary>
        /// XML Signature namespace
        /// </summary>
        public const string ds = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// WS-Addressing namespace
        /// </summary>
        public const string wsa = "http://www.w3.org/2005/08/addressing";


        /// <summary>
        /// SDX query expression representation namespace.
        /// </summary>
        public const string QueryV1 = "http://sdx.obrabex.example/namespace/queryexpr/1";

        /// <summary>
        /// Web SDX protocol datatypes namespace.
        /// </summary>
        public const string WebV1 = "http://sdx.obrabex.example/namespace/web/1";

        /// <summary>
        /// Client policy datatypes namespace.
        /// </summary>
        public const string ClientPolV1 = "http://sdx.obrabex.example/namespace/clientpolicies/1";

        /// <summary>
        /// Client info datatypes namespace.
        /// </summary>
        public const string ClientInfoV1 = "http://sdx.obrabex.example/namespace/clientinfo/1";

        /// <summary>
        /// Shared service to service datatypes namespace.
        /// </summary>
        public const string CommonDataV1 = "http://sdx.obrabex.example/namespace/data/1";

        /// <summary>
        /// Connection Point webservices namespace.
        /// </summary>
        public const string ConnectionPointV1 = "http://sdx.obrabex.example/namespace/cp/1";

        /// <summary>
        /// Task management service namespace.
        /// </summary>
        public const string TaskServiceV1 = "http://sdx.obrabex.example/namespace/taskmgr/1";

        /// <summary>
        /// Connection Point Admin webservices namespace.
        /// </summary>
        public const string ConnectionPointAdminV1 = "http://sdx.obrabex.example/namespace/cpadmin/1";

        /// <summary>
        /// Connection Point Federation webservice namespace.
        /// </summary>
        public const string ConnectionPointFederationV1 = "http://sdx.obrabex.example/namespace/cpfederation/1";

        /// <summary>
        /// Authentication service namespace.
        /// </summary>
        public const string AuthenticationServiceV1 = "http://sdx.obrabex.example/namespace/au/1";

        /// <summary>
        /// Billing service namespace.
        /// </summary>
        public const string BillingV1 = "http://sdx.obrabex.example/namespace/billing/1";

        /// <summary>
        /// Server policies namespace.
        /// </summary>
        public const string ServerPolV1 = "http://sdx.obrabex.example/namespace/serverpolicies/1";

        /// <summary>
        /// Server Web Reply datatypes namespace.
        /// </summary>
        public const string WebReplyV1 = "http://sdx.obrabex.example/namespace/webreply/1";

        /// <summary>
        /// Secure PDF v1 datatypes namespace.
        /// </summary>
        public const string PdfV1 = "http://sdx.obrabex.example/namespace/pdf/1";
    }
    
    /// <summary>
    /// Constant definitions for MediaHistory management arguments.
    /// </summary>
    public static class MediaHistorySearchFields
    {
        /// <summary>
        /// The unique identifier of a specific event
        /// </summary>
        public const string lEventId = "EventId";

        /// <summary>
        /// The DTN of the BP creating the entry
        /// </summary>
        public const string gMediaId = "MediaId";

        /// <summary>
        /// Time the event occurred (defaults to Now if not set)
        /// </summary>
        public const string dTimeUtc = "TimeUtc";

        /// <summary>
        /// Unique ID of the organisation process the event.
        /// </summary>
        public const string gOrganizationId = "OrganizationId";

        /// <summary>
        /// Unique Id of the obejct the log is on behalf of
        /// </summary>
        public const string gObjectId = "ObjectId";

        /// <summary>
        /// Name of the event
        /// </summary>
        public const string iEventCode = "EventCode";

        /// <summary>
        /// Type of the event, consistent with the ids of the MediaHistory client
        /// </summary>
        public const string iPolicyTypeId = "iPolicyTypeId";

        /// <summary>
        /// The DN of the object which performed the event
        /// </summary>
        public const string sObjectDn = "sObjectDn";
    }
    
    /// <summary>
    /// Constant definitions for media management arguments.
    /// </summary>
    public static class MediaSearchFields
    {
        #region operational media attributes

        /// <summary>
        /// Unique Gid of the media
        /// </summary>
        public const string gMediaId = "MediaId";

        /// <summary>
        /// The media label
        /// </summary>
        public const string sMediaLabel = "MediaLabel";

        /// <summary>
        /// Date and time when media was created.
        /// </summary>
        public const string dRegistrationUtc = "RegistrationUtc";

        /// <summary>
        /// Date and time of last access to this media record
        /// </summary>
        public const string dLastAccessUtc = "LastAccessUtc";

        /// <summary>
        /// Date and time of the last change to the media property or child record
        /// </summary>
        public const string dLastUpdateUtc = "LastUpdateUtc";

        /// <summary>
        /// Media burning date (in UTC)
        /// </summary>
        public const string dBurningUtc = "BurningUtc";

        /// <summary>
        /// Date after which this message cannot be decrypted/accessed
        /// </summary>
        public const string dNotAfterUtc = "NotAfterUtc";

        /// <summary>
        /// Date before which this message cannot be decrypted/accessed.
        /// </summary>
        public const string dNotBeforeUtc = "NotBeforeUtc";

        /// <summary>
        /// Status of the message
        /// </summary>
        public const string iStatus = "Status";

        /// <summary>
        /// Unique ID of the organisation that sent the message
        /// </summary>
        public const string gOrganizationId = "OrganizationId";

        /// <summary>
        /// Unique ID of the user who sent (created) the media
        /// </summary>
        public const string gCreatorId = "CreatorId";

        /// <summary>
        /// Indicates whether there are pending access requests.
        /// </summary>
        public const string iHasPendingAccessRequests = "HasPendingAccessRequests";

        /// <summary>
        ///  Recipient of this media
        /// </summary>
        public const string sRecipient = "Recipient";
        #endregion

        #region detail media attributes

        /// <summary>
        /// Code of the client tag
        /// </summary>
        public const string sTag = "Tag";

        /// <summary>
        /// Description of the media (sent as supplimentary information)
        /// </summary>
        public const string sDescription = "Description";
        
        /// <summary>
        /// General string used for calculations of file uploads from certain clients
        /// </summary>
        public const string sGeneral = "General";

        /// <summary>
        /// UPN of the user who sends the media.
        /// </summary>
        public const string sCreatorUpn = "CreatorUpn";

        /// <summary>
        /// Display name of the user who sends the media
        /// </summary>
        public const string sCreatorDisplayName = "CreatorDisplayName";

        /// <summary>
        /// Unique ID of the security label which represents level of security for contents.
        /// </summary>
        public const string sSecurityLabelId = "SecurityLabelId";

        /// <summary>
        /// Captioned name for SecurityLabelId.
        /// </summary>
        public const string sSecurityLabelName = "SecurityLabelName";

        /// <summary>
        /// Number of contained files in media.
        /// </summary>
        public const string iContentsFiles = "ContentsFiles";

        /// <summary>
        /// Size of all the files in media (ContentsFiles).
        /// </summary>
        public const string lContentsSize = "ContentsSize";

        /// <summary>
        /// Size of the media (ContentsSize + metadata/header overhead).
        /// </summary>
        public const string lMediaSize = "MediaSize";

        /// <summary>
        /// true when the creator is a child, false otherwise
        /// </summary>
        public const string sCreatorIsChild = "CreatorIsChild";

        /// <summary>
        /// The sequential, contiguous number of the media, per its organisation
        /// </summary>
        public const string lMediaNo = "MediaNo";

        /// <summary>
        /// The number of pending access requests
        /// </summary>
        public const string iPendingAccessRequests = "PendingAccessRequests";

        #endregion
    }

    /// <summary>
    /// Constant definitions for client management arguments.
    /// </summary>
    public static class OrganizationSearchFields
    {
        /// <summary>
        /// Whether the organisation is verified.
        /// </summary>
        public const string bVerified = "IsVerified";

        /// <summary>
        /// Organisation name
        /// </summary>
        public const string sName = "OrganizationName";

        /// <summary>
        /// Organisation ID (GUID)
        /// </summary>
        public const string gOrgId = "OrganizationId";

        /// <summary>
        /// Organisation ID (sequence number)
        /// </summary>
        public const string iSeqNo = "OrganizationSeqNo";

        /// <summary>
        /// Organisation code
        /// </summary>
        public const string sCode = "OrganizationCode";

        /// <summary>
        /// date/time of the ord created or modified
        /// </summary>
        public const string dTimeUtc = "TimeUtc";
       
        /// <summary>
        /// DN of the Account Manager for this partner
        /// </summary>
        public const string sInternalAccountManager = "InternalAccountManager";

        /// <summary>
        /// DN of the Technical Account Manager for this partner.
        /// </summary>
        public const string sInternalTechnicalAccountManager = "InternalTechnicalAccountManager";

        /// <summary>
        /// Account type (1=Commercial, 2=Trial, 4=Support, 8=Demo, 255=Other).
        /// </summary>
        public const string iInternalAccountType = "InternalAccountType";

        /// <summary>
        /// The type of the partnership(0=Normal Partner, 1=Billing Partner, 2=Management Partner, 3=Management and Billing Partner).
        /// </summary>
        public const string iPartnerType = "PartnerType";

        /// <summary>
        /// ID (GUID) of the Billing Partner
        /// </summary>
        public const string gBillingPartnerId = "BillingPartnerId";

        /// <summary>
        /// ID (GUID) of the primary Management Partner
        /// </summary>
        public const string gManagementPartnerId = "ManagementPartnerId";

        /// <summary>
        /// ID (GUID) of the secondary Management Partner, if customer is rolled down to partner level.
        /// </summary>
        public const string gManagementPartner2Id = "ManagementPartner2Id";
    }

    /// <summary>
    /// SDX intents.
    /// </summary>
    public static class RequestIntents
    {
        /// <summary>
        /// The key archival constant
        /// </summary>
        public const string KeyArchival = "archival";
    }

    /// <summary>
    /// Options set for reply and forward operations.
    /// </summary>
    [Flags]
    public enum RestrictionReplyOptions
    {
        /// <summary>
        /// No options.
        /// </summary>
        None = 0,

        /// <summary>
        /// Allow setting forward options.
        /// </summary>
        Forward = 0x01,

        /// <summary>
        /// Allow setting the reply options.
        /// </summary>
        Reply = 0x02,

        /// <summary>
        /// Allow setting the reply to all options.
        /// </summary>
        ReplyAll = 0x04,

        /// <summary>
        /// Indicates the set is control by the range begin included forward,reply and reply to all. Range can be truncated by removing options.
        /// </summary>
        Subset = 0x08,

        /// <summary>
        /// Indicates that forward, reply and reply to all are enabled by default.
        /// Removing some options from the default will result in truncated range of options.
        /// Please note that this value is equivalent to Forward | Reply | ReplyAll.
        /// </summary>
        Default = Forward | Reply | ReplyAll
    }

    /// <summary>
    /// Authentication schemes available to SDX clients authenticating with SDX web services. Note that different schemes may be permissible for
    /// authenticating with different services (e.g. digest authentication is usually not available for proxies).
    /// </summary>
    [Flags, XmlType(Namespace = Namespaces.ClientPolV1)]
    public enum SdxAuthenticationType
    {
        /// <summary>
        /// No authentication. This is rarely supported (for example, at least the proxy server should be authenticated).
        /// </summary>
        None = 0,

        /// <summary>
        /// Guest or anonymous authentication – suitable for free or shareware applications
        /// </summary>
        Anonymous = 1,

        /// <summary>
        /// Plain text sending of user name and Password over HTTP or HTTPS.
        /// </summary>
        Basic = 2,

        /// <summary>
        /// Encrypted digest of user name and Password. Not suitable for Proxy (proxy implementation can use a reverse-Response of Negotiate instead)
        /// </summary>
        Digest = 4,

        /// <summary>
        /// NTLM or better authentication (understood by passwords, NTLM/v2, kerberos)
        /// </summary>
        Negotiate = 0x8,

        /// <summary>
        /// NTLM authentication. Basic network login authentication without additional password service. Lower than Negotiate, see where Windows considers that appropriate.
        /// </summary>
        Ntlm = 0x10,

        /// <summary>
        /// Inherited value from Http library. Not recommended.
        /// </summary>
        IntegratedWindowsAuthentication = 0x20,

        /// <summary>
        /// Any authentication is acceptable, but it is not specified which will be used.
        /// </summary>
        Any = 0x1000,

        /// <summary>
        /// Allows falling back to doing a regular request anonymously if authentication would fail.
        /// </summary>
        PromptIfDenied = 0x2000,

        /// <summary>
        /// Ask the user for credentials.
        /// </summary>
        Prompt = 0x4000,

        /// <summary>
        /// The default credentials of the signed-in Windows user.
        /// </summary>
        WindowsDefault = 0x8000
    }
    
    /// <summary>
    /// Event code values.
    /// </summary>
    public enum EventCode
    {
        /// <summary>
        /// Not a valid value.
        /// </summary>
        Unknown = 0,
        
        /// <summary>
        /// Category of all media events.
        /// </summary>
        Category_Media = 0x01000000,
        
        /// <summary>
        /// Last acceptable media event code.
        /// </summary>
        Category_MediaEnd = 0x01FFFFFF,
        
        /// <summary>
        /// Category of all account events.
        /// </summary>
        Category_Account = 0x02000000,
        
        /// <summary>
        /// Category of business account event.
        /// </summary>
        Category_BusinessAccount = 0x03000000,
        
        /// <summary>
        /// Category of server contextual events.
        /// </summary>
        Category_Server = 0x04000000,

        /// <summary>
        /// Category identifiers mask.
        /// </summary>
        Category_Mask = 0x7F000000,

        /// <summary>
        /// Subcategory identifying media access grant.
        /// </summary>
        Subcategory_AccessGranted = 0x00010000,

        /// <summary>
        /// Subcategory identifying media access denial.
        /// </summary>
        Subcategory_AccessDenied = 0x00020000,

        /// <summary>
        /// Subcategory identifying account registration.
        /// </summary>
        Subcategory_Registraton = 0x00030000,

        /// <summary>
        /// Subcategory identifying account item modification.
        /// </summary>
        Subcategory_Modification = 0x00040000,
        
        /// <summary>
        /// Subcategory identifying account state changes.
        /// </summary>
        Subcategory_UserChange = 0x00050000,

        /// <summary>
        /// Subcategory identifying denial of anonymous access.
        /// </summary>
        Subcategory_AccessDeniedAnonymous = 0x00060000,

        /// <summary>
        /// Subcategory identifying access request.
        /// </summary>
        Subcategory_AccessRequest = 0x00070000,

        /// <summary>
        /// Subcategory identifying administrator initiated action.
        /// </summary>
        Subcategory_AdminAction = 0x00080000,

        /// <summary>
        /// Subcategory identifiers mask.
        /// </summary>
        Subcategory_Mask = 0x00FF0000,

        /// <summary>
        /// Flag indicating federation related event.
        /// </summary>
        Federation_Mask = 0x00008000,

        /// <summary>
        /// Code values mask.
        /// </summary>
        Code_Mask = 0x0000FFFF,


        /// <summary>
        /// Media created.
        /// </summary>
        MediaCreated = Category_Media | Subcategory_Registraton | 1,

        /// <summary>
        /// Media is considered accessible by given user.
        /// </summary>
        MediaAccessGranted = Category_Media | Subcategory_AccessGranted | 2,

        /// <summary>
        /// Media is considered not accessible by given user (for reasons other than authentication).
        /// </summary>
        MediaAccessDenied = Category_Media | Subcategory_AccessDenied | 3,

        /// <summary>
        /// Media properties updated.
        /// </summary>
        MediaPropertyChange = Category_Media | Subcategory_Modification | 4,

        /// <summary>
        /// Media status change.
        /// </summary>
        MediaStatusChange = Category_Media | Subcategory_Modification | 5,

        /// <summary>
        /// Media is considered accessible by given user via a proxy.
        /// </summary>
        MediaAccessGrantedByProxy = Category_Media | Subcategory_AccessGranted | 6,

        /// <summary>
        /// Offline data has been downloaded and a copy granted.
        /// </summary>
        MediaAccessOfflineDataReleased = Category_Media | Subcategory_Modification | 7,

        /// <summary>
        /// Media created via a gateway.
        /// </summary>
        MediaCreatedViaGateway = Category_Media | Subcategory_Registraton | 8,

        /// <summary>
        /// Media is considered accessible by a gateway.
        /// </summary>
        MediaAccessGrantedByProxyToGateway = Category_Media | Subcategory_AccessGranted | 9,

        /// <summary>
        /// Media requires a stronger method for authentication.
        /// </summary>
        MediaAccessAuthenticationRequired = Category_Media | Subcategory_AccessDeniedAnonymous | 10,

        /// <summary>
        /// Media is deleted. Media labels removed, data contents deleted where allowed.
        /// </summary>
        MediaDeleted = Category_Media | Subcategory_Modification | 11,

        /// <summary>
        /// Media packet created.
        /// </summary>
        MediaPacketCreated = Category_Media | Subcategory_Registraton | 12,

        /// <summary>
        /// Approval required for creation.
        /// </summary>
        MediaApprovalRequired = Category_Media | Subcategory_Registraton | 13,

        /// <summary>
        /// Access request received.
        /// </summary>
        MediaAccessRequestReceived = Category_Media | Subcategory_AccessRequest | 12,

        /// <summary>
        /// Access request granted.
        /// </summary>
        MediaAccessRequestGranted = Category_Media | Subcategory_AccessRequest | 13,

        /// <summary>
        /// Access request denied.
        /// </summary>
        MediaAccessRequestDenied = Category_Media | Subcategory_AccessRequest | 14,

        /// <summary>
        /// Archival service considered the access request to be accessible by given gateway.
        /// </summary>
        MediaAccessGrantedByProxyToGatewayArchival = Category_Media | Subcategory_AccessGranted | 20,

        /// <summary>
        /// Media is considered accessible by given user.
        /// </summary>
        MediaAccessFederationGranted = Category_Media | Subcategory_AccessGranted | Federation_Mask | 2,

        /// <summary>
        /// Media is considered not accessible by given user (for reasons other than authentication).
        /// </summary>
        MediaAccessFederationDenied = Category_Media | Subcategory_AccessDenied | Federation_Mask | 3,

        /// <summary>
        /// Media is considered accessible by given user via a proxy.
        /// </summary>
        MediaAccessFederationGrantedByProxy = Category_Media | Subcategory_AccessGranted | Federation_Mask | 6,

        /// <summary>
        /// Media is considered accessible by a gateway.
        /// </summary>
        MediaAccessFederationGrantedByProxyToGateway = Category_Media | Subcategory_AccessGranted | Federation_Mask | 9,

        /// <summary>
        /// Media requires a stronger method for authentication.
        /// </summary>
        MediaAccessFederatedAuthenticationRequired = Category_Media | Subcategory_AccessDeniedAnonymous | Federation_Mask | 10,

        /// <summary>
        /// Media is considered accessible by moving storage via rac.
        /// </summary>
        MediaAccessRacFederationGranted = Category_Media | Subcategory_AccessGranted | Federation_Mask | 11,

        /// <summary>
        /// Archival service considered the access request to be accessible by given gateway.
        /// </summary>
        MediaAccessFederationGrantedByProxyToGatewayArchival = Category_Media | Subcategory_AccessGranted | Federation_Mask | 20,


        /// <summary>
        /// User account created.
        /// </summary>
        UserAccountCreated = Category_Account | Subcategory_Registraton | 1000,

        /// <summary>
        /// User account password reset.
        /// </summary>
        UserAccountPasswordReset = Category_Account | Subcategory_Modification | 1001,

        /// <summary>
        /// User account information modified.
        /// </summary>
        UserAccountPropertyModified = Category_Account | Subcategory_Modification | 1002,

        /// <summary>
        /// User account email address modified.
        /// </summary>
        UserAccountEmailModified = Category_Account | Subcategory_Modification | 1003,

        /// <summary>
        /// User account UPN modified.
        /// </summary>
        UserAccountUserPrincipalNameModified = Category_Account | Subcategory_Modification | 1004,

        /// <summary>
        /// User account password changed.
        /// </summary>
        UserAccountPasswordChanged = Category_Account | Subcategory_Modification | 1005,

        /// <summary>
        /// User account proxies changed.
        /// </summary>
        UserProxiesSet = Category_Account | Subcategory_Modification | 1006,

        /// <summary>
        /// User account security questions and answers changed (not in admin environment).
        /// </summary>
        UserAccountSecurityQuestionsChanged = Category_Account | Subcategory_Modification | 1007,

        /// <summary>
        /// User account password reset initiated (reset link).
        /// </summary>
        UserAccountPasswordResetInitiated = Category_Account | Subcategory_Modification | 1008,

        /// <summary>
        /// User account security questions failed to be provided.
        /// </summary>
        UserAccountSecurityQuestionsInvalid = Category_Account | Subcategory_AccessDenied | 1009,

        /// <summary>
        /// User account removed.
        /// </summary>
        UserAccountDeleted = Category_Account | Subcategory_UserChange | 1120,

        /// <summary>
        /// User account deletion request received.
        /// </summary>
        UserAccountDeletionRequest = Category_Account | Subcategory_Registraton | 1130,

        /// <summary>
        /// User account deletion request cancelled.
        /// </summary>
        UserAccountDeletionRequestCancel = Category_Account | Subcategory_Registraton | 1131,

        /// <summary>
        /// User account password reset initiated by administrator.
        /// </summary>
        UserAccountAdminPasswordResetInitiated = Category_Account | Subcategory_AdminAction | 1200,

        /// <summary>
        /// User account security questions and answers changed by administrator.
        /// </summary>
        UserAccountAdminSecurityQuestionsReset = Category_Account | Subcategory_AdminAction | 1202,

        /// <summary>
        /// User account proxies changed by administrator.
        /// </summary>
        UserAccountAdminUserProxiesSet = Category_Account | Subcategory_AdminAction | 1203,

        /// <summary>
        /// User account password reset by administrator.
        /// </summary>
        UserAccountAdminPasswordReset = Category_Account | Subcategory_AdminAction | 1204,

        /// <summary>
        /// User account updated by administrator.
        /// </summary>
        UserAccountAdminUpdated = Category_Account | Subcategory_AdminAction | 1205,


        /// <summary>
        /// Business account created.
        /// </summary>
        BusinessAccountCreated = Category_BusinessAccount | Subcategory_Registraton | 2000,

        /// <summary>
        /// Business user invited.
        /// </summary>
        BusinessUserInvited = Category_BusinessAccount | Subcategory_Registraton | 2001,

        /// <summary>
        /// Business policy changed.
        /// </summary>
        BusinessPolicySet = Category_BusinessAccount | Subcategory_Modification | 2002,

        /// <summary>
        /// Business details changed
        /// </summary>
        BusinessDetailsChanged = Category_BusinessAccount | Subcategory_Modification | 2003,

        /// <summary>
        /// Business features changed
        /// </summary>
        BusinessFeaturesChanged = Category_BusinessAccount | Subcategory_Modification | 2004,

        /// <summary>
        /// Business user account staff changed
        /// </summary>
        BusinessPolicySetStaff = Category_BusinessAccount | Subcategory_Modification | 2005,

        /// <summary>
        /// A business user has confirmed the invitation to join Obrabex
        /// </summary>
        BusinessUserJoined = Category_BusinessAccount | Subcategory_Registraton | 2006,
        
        /// <summary>
        /// Business SSO settings changed
        /// </summary>
        BusinessSsoDetailsChanged = Category_BusinessAccount | Subcategory_Modification | 2007,
        
        /// <summary>
        /// Business Account invite rules changed
        /// </summary>
        BusinessAccountInviteRulesChanged = Category_BusinessAccount | Subcategory_Modification | 2008,

        /// <summary>
        /// Policy Note created
        /// </summary>
        BusinessPolicyNoteCreated = Category_BusinessAccount | Subcategory_Modification | 2010,

        /// <summary>
        /// Policy Note updated
        /// </summary>
        BusinessPolicyNoteUpdated = Category_BusinessAccount | Subcategory_Modification | 2011,

        /// <summary>
        /// Policy Note deleted
        /// </summary>
        BusinessPolicyNoteDeleted = Category_BusinessAccount | Subcategory_Modification | 2012,

        /// <summary>
        /// Business Account structure created
        /// </summary>
        BusinessStructureCreated = Category_BusinessAccount | Subcategory_Modification | 2013,

        /// <summary>
        /// Business Account structure renamed
        /// </summary>
        BusinessStructureRenamed = Category_BusinessAccount | Subcategory_Modification | 2014,

        /// <summary>
        /// Business Account structure deleted
        /// </summary>
        BusinessStructureDeleted = Category_BusinessAccount | Subcategory_Modification | 2015,

        /// <summary>
        /// Business account deleted.
        /// </summary>
        BusinessAccountDeleted = Category_BusinessAccount | Subcategory_Modification | 2020,

        /// <summary>
        /// Business user account deleted.
        /// </summary>
        BusinessUserAccountDeleted = Category_Account | Subcategory_UserChange | 2100,

        /// <summary>
        /// Business user account demoted.
        /// </summary>
        BusinessUserAccountDemoted = Category_Account | Subcategory_UserChange | 2101,

        /// <summary>
        /// Business user account modified.
        /// </summary>
        BusinessUserAccountModified = Category_Account | Subcategory_UserChange | 2102,

        /// <summary>
        /// Business user account password reset.
        /// </summary>
        BusinessUserAccountPasswordReset = Category_Account | Subcategory_UserChange | 2103,

        /// <summary>
        /// Business user account moved.
        /// </summary>
        BusinessUserAccountMoved = Category_Account | Subcategory_UserChange | 2104,

        /// <summary>
        /// Business user account created via an API.
        /// </summary>
        BusinessUserAccountCreated = Category_Account | Subcategory_Registraton | 2105,

        /// <summary>
        /// Business user account created on behalf of another.
        /// </summary>
        BusinessUserAccountCreatedOnBehalf = Category_Account | Subcategory_Registraton | 2106,

        /// <summary>
        /// Business user account moved in.
        /// </summary>
        BusinessAccountUserMovedIn = Category_BusinessAccount | Subcategory_Registraton | 2107,

        /// <summary>
        /// Business user account moved out.
        /// </summary>
        BusinessAccountUserMovedOut = Category_BusinessAccount | Subcategory_Registraton | 2108,

        /// <summary>
        /// Server sso configuration modified
        /// </summary>
        ServerSSOConfigurationChanged = Category_Server | Subcategory_Modification | 2200,

        /// <summary>
        /// External service added to private storage module
        /// </summary>
        ServerS3AccountAdded = Category_Server | Subcategory_Modification | 2201,

        /// <summary>
        /// External service updated in the private storage module
        /// </summary>
        ServerS3AccountUpdated = Category_Server | Subcategory_Modification | 2202,

        /// <summary>
        /// External service deleted from private storage module
        /// </summary>
        ServerS3AccountDeleted = Category_Server | Subcategory_Modification | 2203,

        /// <summary>
        /// External service added to external services module
        /// </summary>
        ServerExternalServiceAdded = Category_Server | Subcategory_Modification | 2204,

        /// <summary>
        /// External service updated in external service module
        /// </summary>
        ServerExternalServiceUpdated = Category_Server | Subcategory_Modification | 2205,

        /// <summary>
        /// External service deleted from external services module
        /// </summary>
        ServerExternalServiceDeleted = Category_Server | Subcategory_Modification | 2206

    }
   
    /// <summary>
    /// Encryption algorithms.
    /// </summary>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// Unknown mode.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Automatic selection based on server policy or other side's capabilities
        /// </summary>
        [System.Xml.Serialization.XmlEnum]
        Auto = 0,

        /// <summary>
        /// Legacy; reported through AVAILABLE only
        /// </summary>
        [Obsolete]
        Aes256_1key_CBC = 0x07,

        /// <summary>
        /// Legacy; reported through AVAILABLE only
        /// </summary>
        [Obsolete]
        Aes128_1key_CBC = 0x08,

        /// <summary>
        /// AES/CBC encryption, 256bit key size, PKCS#7 padding (with naive key masking transform)
        /// </summary>
        [XmlEnum("Aes256_1key_CBC")]
        Aes256Cbc = 0x07,

        /// <summary>
        /// AES/CBC encryption, 128bit key size, PKCS#7 padding (with naive key masking transform)
        /// </summary>
        [XmlEnum("Aes128_1key_CBC")]
        Aes128Cbc = 0x08,

        /// <summary>
        /// RSA-OAEP/SHA-256 mode.
        /// </summary>
        RsaOaepSha256 = 0x80,

        /// <summary>
        /// RSA-OAEP/SHA-1 mode.
        /// </summary>
        RsaOaepSha1 = 0x81,
    }

    /// <summary>
    /// Client types.
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// Not a valid value.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// .NET stand-alone client.
        /// </summary>
        Full = 1,

        /// <summary>
        /// .NET stand-alone client.
        /// </summary>
        SDXBrowser = 2,

        /// <summary>
        /// Command line interface client.
        /// </summary>
        SwitchTool = 3,

        /// <summary>
        /// Command line interface client.
        /// </summary>
        SWCmd = 3,

        /// <summary>
        /// Symbian client.
        /// </summary>
        Blackberry = 4, 

        /// <summary>
        /// OSX client.
        /// </summary>
        OSX = 5,

        /// <summary>
        /// iOS client.
        /// </summary>
        iOS = 6,

        /// <summary>
        /// Android client.
        /// </summary>
        Android = 7,

        /// <summary>
        /// Java client.
        /// </summary>
        JavaDesktop = 8,

        /// <summary>
        /// Java 'javaplugin' client via web browser. Plugin only.
        /// </summary>
        JavaApplet  = 9,

        /// <summary>
        /// Web reader.
        /// </summary>
        WebReader = 10,

        /// <summary>
        /// .NET web reader using Silverlight.
        /// </summary>
        SilverlightReader = 11,

        /// <summary>
        /// Gateway server.
        /// </summary>
        Gateway = 12,

        /// <summary>
        /// Admin UI.
        /// </summary>
        AdminUI = 13,

        /// <summary>
        /// Windows Phone .NET client.
        /// </summary>
        WindowsPhone = 14,

        /// <summary>
        /// Archival file transfer client.
        /// </summary>
        Aft = 15,

        /// <summary>
        /// Non-GUI Java client.
        /// </summary>
        Workspace = 16,

        /// <summary>
        /// Server API
        /// </summary>
        ApiService = 17,

        /// <summary>
        /// Control Point admin tool
        /// </summary>
        CPAdmin = 18,

        /// <summary>
        /// Client is running in Office.js via Exchange Add-in
        /// </summary>
        OfficeJs = 19,

        /// <summary>
        /// Command line client (same value as SWCmd).
        /// </summary>
        CommandLine = 3,
    }
    
    /// <summary>
    /// Enterprise ClientSSOMode
    /// </summary>
    public enum ClientSsoMode
    {
        /// <summary>
        /// SSO is disabled. Use SDX username and password authentication.
        /// </summary>
        None = 0,

        /// <summary>
        /// This authentication mode chooses ADFS Mixed Username or WS-Fed based on the users .NET version
        /// this is old win XP issue and win7 should not need this option
        /// </summary>
        Auto = 1,

        /// <summary>
        /// ADFS
        /// </summary>
        Adfs = 2,

        /// <summary>
        /// Windows Federation
        /// </summary>
        WsFed = 3,

        /// <summary>
        /// SAML2
        /// </summary>
        Saml2 = 4,

        /// <summary>
        /// ADFS MixedUsername for WIndows XP users
        /// </summary>
        AdfsUsernameMixed = 5,

        /// <summary>
        /// OpenId
        /// </summary>
        OpenId = 6,

        // Names of the newer version of this enum. Where a name is another spelling of an existing
        // mode it shares its value, so modes read by ClientSsoConfiguration.Parse match either name.

        /// <summary>SSO is disabled (same as None).</summary>
        Disabled = None,

        /// <summary>ADFS (same as Adfs).</summary>
        ADFS = Adfs,

        /// <summary>WS-Federation (same as WsFed).</summary>
        WsFederation = WsFed,

        /// <summary>SAML (same as Saml2).</summary>
        Saml = Saml2,

        /// <summary>OpenID Connect (same as OpenId).</summary>
        OpenIdConnect = OpenId,

        /// <summary>Mode looked up per user from the global directory configuration.</summary>
        Global = 7,

        /// <summary>SDX username and password.</summary>
        Password = 8,

        /// <summary>Windows integrated sign-in, falling back to other modes.</summary>
        Ntlm = 9,

        /// <summary>Windows integrated sign-in only.</summary>
        NtlmOnly = 10,

        /// <summary>WS-Federation without a fallback.</summary>
        ForceWsFederation = 11,

        /// <summary>OpenID Connect against Azure AD.</summary>
        OpenIdAzureAd = 12,

        /// <summary>WS-Federation against Azure AD.</summary>
        WsFedAzureAd = 13,

        /// <summary>Browser sign-in screen for Azure.</summary>
        AzureScreen = 14,

        /// <summary>Browser sign-in screen with a mobile phone.</summary>
        MobilePhoneScreen = 15,

        /// <summary>Browser OAuth sign-in screen.</summary>
        OAuthScreen = 16,

        /// <summary>Direct username and password sign-in to the server.</summary>
        EsiDirect = 17,
    }
    
    /// <summary>
    /// The obrabex OID root
    /// </summary>
    public static class ObrabexOid
    {        
        /// <summary>
        /// Obrabex in IANA PEN 36665
        /// </summary>
        public const string Obrabex = "1.3.6.1.4.1.36665";

        /// <summary>
        /// SDX Sub-system 1
        /// </summary>
        public const string Switch = "1.3.6.1.4.1.36665.1";

        /// <summary>
        /// SDX Sub-system 1.3
        /// </summary>
        public const string Federation = "1.3.6.1.4.1.36665.1.3";

        /// <summary>
        /// SDX Certificate Usage for federation usages
        /// </summary>
        public const string Federation_KeyUsage = "1.3.6.1.4.1.36665.1.3.1";


        /// <summary>
        /// SDX Certificate Usage for USAGE_PROXY_AUTH, A proxy being authenticated using this certificate.
        /// </summary>
        public const string Federation_KeyUsage_ProxyAuth = "1.3.6.1.4.1.36665.1.3.1.1";

        /// <summary>
        /// SDX policy objects for federation
        /// </summary>
        public const string Federation_Policy = "1.3.6.1.4.1.36665.1.3.2";


        /// <summary>
        /// SDX policy trust network OIDs
        /// </summary>
        public const string Federation_Policy_TrustNetwork = "1.3.6.1.4.1.36665.1.3.2.3";

        /// <summary>
        /// The naming value of OBRABEX trust network production red trust group
        /// </summary>
        public const string Federation_Policy_ObrabexTrustNetwork = Federation_Policy_TrustNetwork + ".1";



        /// <summary>
        /// The original naming value of the testing certificate on green and amber trust network.
        /// </summary>
        public const string Federation_Policy_TestTrustNetwork1 = Federation_Policy_TrustNetwork + ".9999.1";

        /// <summary>
        /// The uplifted OID value of the testing certificate on green and amber trust network.
        /// </summary>
        public const string Federation_Policy_TestTrustNetwork2 = Federation_Policy_TrustNetwork + ".9999.2";


        /// <summary>
        /// The directory holding any (future) URI definitions OIDs
        /// </summary>
        public const string Federation_Uris = "1.3.6.1.4.1.36665.1.3.3";
    }
}
