namespace Obrabex.Sdx.ClientServer.CSLib
{
    using System;

    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.ClientServer.CSLib.WS;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

    using Obrabex.Common.Crypto;
    using Obrabex.Common.RestClient;
    using Obrabex.Sdx.ClientServer.CommonData.Search;

    /// <summary>
    /// Reasons access might be denied.
    /// </summary>
    [Serializable]
    public enum AccessDenialReason
    {
        /// <summary>
        /// unknown reason, should not happen.
        /// </summary>
        Unspecified,

        /// <summary>
        /// access is denied because the media cannot be modified (for
        /// example, because it has status expired or revoked).
        /// </summary>
        MediaCannotBeModified,

        /// <summary>
        /// access is denied because this is not an allowed recipient.
        /// </summary>
        RecipientNotAllowed,

        /// <summary>
        /// access was blocked by policy.
        /// </summary>
        PolicyBlock,

        /// <summary>
        /// access is denied because the media for example has the wrong state (for
        /// example, because it has status waiting or too late to recover - this
        /// only affects admin users).
        /// </summary>
        InappropriateMediaState,

        /// <summary>
        /// the user does not have privileges to grant access.
        /// </summary>
        InsufficientPrivileges,

        /// <summary>
        /// the media has expired.
        /// </summary>
        Expired,

        /// <summary>
        /// the media is not yet active.
        /// </summary>
        NotYetValid,

        /// <summary>
        /// an authentication problem occurred.  Credentials (e.g. password) should
        /// be sent.
        /// </summary>
        AuthenticationRequired,

        /// <summary>
        /// there is a problem with the account of the media's author.
        /// </summary>
        AuthorAccountProblems,

        /// <summary>
        /// the policy note must be accepted before access can be granted.
        /// </summary>
        PolicyNoteMustBeAccepted,

        /// <summary>
        /// a problem occurred during federation to AD FS.
        /// </summary>
        FederationProblems,

        /// <summary>
        /// software out of date, contact your net administrator
        /// </summary>
        IncompatibleSoftware,

        /// <summary>
        /// must answer a retry question (qs retry)
        /// </summary>
        PolicyNoteInvalidAnswer,

        /// <summary>
        /// a one-time password must be given
        /// </summary>
        OtpRequired,

        /// <summary>
        /// the captcha answer was not accepted
        /// </summary>
        CaptchaRulesFailure,

        /// <summary>
        /// the media may not be accessed any more times
        /// </summary>
        MaximumTotalAccessReached,

        // Names other callers use for the reasons above.
        PolicyDenied = PolicyNoteMustBeAccepted,
        MediumExpired = Expired,
        MediumNotYetValid = NotYetValid
    }

    /// <summary>
    /// FIPS compliance mode.
    /// </summary>
    public enum FipsMode
    {
        /// <summary>
        /// FIPS mode is off.
        /// </summary>
        Off = 0,

        /// <summary>
        /// Full FIPS mode.
        /// </summary>
        Full = 1,

        /// <summary>
        /// FIPS mode for cryptography only.
        /// </summary>
        CryptoOnly = 2
    }

    /// <summary>
    /// Suggested actions to fix an error.
    /// </summary>
    [Flags]
    public enum SuggestedActions
    {
        /// <summary>
        /// Hint to the client that no actions will help resolve the problem (it may or may not help to retry).
        /// </summary>
        None = 0,

        /// <summary>
        /// Hint to the client that it should retry to invoke the failed method again.
        /// </summary>
        Retry = 1,

        /// <summary>
        /// Hint to the client that authentication, perhaps via sendWebReaderLink or getWebReplyUrl, may help.
        /// </summary>
        SignIn = 2,

        /// <summary>
        /// Hint to the client that he can get access via the sendAccessRequest.
        /// </summary>
        RequestAccess = 4
    }

    /// <summary>
    /// Secure filter node server connection interface.
    /// </summary>
    public interface IServiceConnection : IDisposable
    {
        /// <summary>
        /// Get AuthenticationServer profile.
        /// </summary>
        AuthServerProfile AuthServerProfile { get; }

        /// <summary>
        /// Save the app's user settings with the server.
        /// Only applicable to SDX service connections.
        /// </summary>
        /// <remarks>
        /// The caller will have previously fetched the UserAccountSettings using SdxServiceConnection.GetUserAccountSettings
        /// and will have posted modifications to the XmlData to the server.  The format of the XML is the responsibility
        /// of the client application.  You may persist user roaming settings with the server up to 1MB in size.
        /// </remarks>
        /// <param name="xml">The XML data to save</param>
        /// <returns></returns>
        string SaveUserSettings(byte[] xml);

        /// <summary>
        /// Registers a new media with the server.
        /// </summary>
        /// <param name="mid">Media Id</param>
        /// <param name="mediaProperties">Media properties</param>
        /// <param name="key">Message key</param>
        /// <param name="contents">Media contents</param>
        /// <returns>media information</returns>
        MediaInfo Register(MediaId mid, MediaProperties mediaProperties, SecretSerializerProtected key, MediaContents contents);

        /// <summary>
        /// Registers a new media with the server.
        /// </summary>
        /// <param name="demType">DEM type</param>
        /// <param name="mid">Media id</param>
        /// <param name="mediaProperties">Media properties</param>
        /// <param name="key">Message key</param>
        /// <param name="contents">Media contents</param>
        /// <returns>media information</returns>
        MediaInfo Register(DEMType demType, MediaId mid,  MediaProperties mediaProperties, SecretSerializerProtected key, MediaContents contents);

        /// <summary>
        /// Confirms the location where the DEM will be uploaded to.
        /// </summary>
        /// <remarks>
        /// The server will always return how its policies would direct the location.  If a
        /// preferred (but not required) location is given but the server policy would use
        /// a different upload location then the suggested upload location is returned
        /// rather than the preferred one.
        /// </remarks>
        /// <param name="demType">DEM type</param>
        /// <param name="mid">Media id</param>
        /// <param name="mediaProperties">Media properties</param>
        /// <param name="contents">Media contents</param>
        /// <returns>upload location</returns>
        UploadLocation ConfirmUploadLocation(DEMType demType, MediaId mid, MediaProperties mediaProperties, MediaContents contents);

        /// <summary>
        /// Returns the URL to send a GET message to to perform a multi-part upload of a DEM.
        /// </summary>
        /// <remarks>
        /// This is the first operation of multi-part upload of a DEM.  If the partNumber is 1
        /// then the UploadPart argument should be null and the returned just provided the URL
        /// to GET the DEM (note that this will cause the Register to occur.)
        ///
        /// For all other partNumbers then part will be the UploadPart information for the previous
        /// part.
        /// 
        /// The complete DEM is created by a call to MultiPartComplete and alternatively partial
        /// multipart DEM creation may be cancelled with MultiPartAbort.
        /// 
        /// After upload location has confirmed via the ConfirmUploadLocation method, you can choose
        /// to send the DEM via multi-part DEM upload. These methods are designed for accommodating
        /// larger packages, and surmount the size limitations imposed by many hardware devices.  It
        /// also allows network issues to be handled more elegantly and allows the system to continue
        /// an upload that has been stopped for some reason or another.  The methods allow external
        /// callers to write code that breaks down a large package in to smaller chunks, which are
        /// then concatenated by the WCF service to form a complete DEM.
        /// Partial uploads are stored in a single server-side directory named after the MediaId.
        /// This directory is automatically removed after the call to MultipartComplete.
        /// Partial uploads owned by other senders are replaced - in other words, there should
        /// only be one partial upload in progress for each media.
        /// If the calling code fails to call MultipartComplete or MultipartAbort then it is
        /// expected that some form of tidying up job is used to remove partial uploads (the
        /// uploads are stored in a directory named <DemLocation>\.multipart\<formatted
        /// MediaId>\*.*, where <DemLocation> is presently as defined in the web.config
        /// appSetting named 'DemLocation'  - typical location: C:\Program Files (x86)\Obrabex\Software\web\uploader)
        /// 
        /// </remarks>
        /// <param name="multipartUri">Header from prior call</param>
        /// <param name="contentType">Content type to use (depends upon first chunk content type)</param>
        /// <param name="partNo">Number of the part to upload</param>
        /// <param name="part">Check for completion of previous part (null for part one)</param>
        /// <returns>UploadPart structure containing the information that the uploader must pass back to the server with the final call to MultipartComplete</returns>
        WebRequestInfo MultiPartGetUpload(string multipartUri, string contentType, int partNo, UploadPart part);


        /// <summary>
        /// Complete the multipart upload of the DEM.
        /// </summary>
        /// <remarks>
        /// This method should be called to finalise the creation of a DEM that had been
        /// uploaded in parts via the MultiPartGetUpload command.
        /// </remarks>
        /// <param name="multipartUri">Uri to Get from prior call to MultiPartGetUpload</param>
        /// <param name="parts">UploadPart structures returned from prior calls to the MultiPartGetUpload</param>
        /// <returns>The standard information recieved from a call to a GetWebReply</returns>
        WebRequestInfo MultiPartComplete(string multipartUri, UploadPart[] parts);

        /// <summary>
        /// Cancels an upload that has been started via the MultiPartGetUpload command.
        /// </summary>
        /// <remarks>
        /// This method should be called to clean-up after a cancelled or failed multi-part
        /// upload.  Call this if you previously initiated an upload with a call to
        /// MutliPartGetUpload but will now no longer proceed to upload (more) parts and may
        /// then finalise the upload with MultiPartComplete.
        /// </remarks>
        /// <param name="multipartUri">Uri from prior call to MultiPartGetUpload</param>
        void MultiPartAbort(string multipartUri);

        /// <summary>
        /// Request access to a media.
        /// </summary>
        /// <remarks>
        /// This method may be used in several ways:
        /// (a) the stage would typically be GRANT, in which case the server
        /// will decide whether to allow access now or request authentication.
        /// (b) the stage could be provided as REQUEST_INFO with the client's
        /// public TLS key (to which the client has the corresponding private key)
        /// provided in informationRequest.clientPublicKeyForTLS.  The required
        /// access request shoud be set accordingly.
        /// This method does not check for authentication problems - all it does is
        /// return a store (strongly encrypted and only intended for use by the
        /// specific client) to be passed to the GM/Node so that it can persist
        /// the access.
        /// (c) the stage could be provided as INSTALL_ACCESS to install an access
        /// for the web reader.  In this case there will usually be no policy note
        /// acceptance information but the access request must indicate whether access
        /// has been acknowledged (handleAccessAcknowledged and matchedKey in informationRequest).
        /// This method will confirm access has been acknowledged and whether accepting
        /// it would be a new decision (the server might have a record that the policy
        /// note for this access has already been accepted).
        /// Instead of a client key store the result may be a web reader redirect
        /// (webReaderUrl).
        /// </remarks>
        /// <param name="mediaId">Media Id</param>
        /// <returns></returns>
        MediaAccessInfo AccessMedia(MediaId mediaId);

        /// <summary>
        /// Request access to a media.
        /// </summary>
        /// <remarks>
        /// This method is an extension of the base AccessMedia method
        /// that additionally includes some first time user profile
        /// information and a token that can be used to provide further
        /// proof that the information provided has been verified.
        /// </remarks>
        /// <param name="mediaId">Media Info Request</param>
        /// <returns></returns>
        MediaAccessInfo AccessMediaEx(MediaAccessRequest mediaId);

        /// <summary>
        /// Get a download location for the package.
        /// </summary>
        /// <remarks>
        /// The download location is based upon a policy that is placed
        /// in the udtoken.  The udtoken must itself be signed by a
        /// token issued with the ERV user attribute policy.  You
        /// may supply a service url, or get the web reader to supply
        /// this for you (as part of webReaderUrl
        /// The package type determines which policy is evaluated by
        /// the client when it redirecte the user to the specified
        /// download location.
        /// </remarks>
        /// <param name="mediaId">Access package parameters</param>
        /// <returns></returns>
        DownloadLocationInfo GetDownloadLocation(MediaAccessRequest mediaId);

        /// <summary>
        /// Get policy note(s) attached to a media.
        /// </summary>
        /// <param name="mediaId"></param>
        /// <param name="policyNoteIds"></param>
        /// <returns></returns>
        PolicyNote[] GetPolicyNotes(MediaId mediaId, string[] policyNoteIds);

        /// <summary>
        /// Search media.
        /// </summary>
        /// <param name="filter">search filter (null to search all (well, the in-scope) media)</param>
        /// <param name="contentsFlags">specifies which media attributes should be returned if available</param>
        /// <returns>Search Media.</returns>
        MediaSearchResult Search(Query filter, MediaInfoComponents contentsFlags);

        /// <summary>
        /// Search media.
        /// </summary>
        /// <param name="filter">search filter (null to search all (well, the in-scope) media)</param>
        /// <param name="contentsFlags">specifies which media attributes should be returned if available</param>
        /// <param name="flags">flags that modify the search, for example to trim the search</param>
        /// <returns></returns>
        MediaSearchResult Search(Query filter, MediaInfoComponents contentsFlags, MediaSearchFlags flags);


        /// <summary>
        /// Search media history.
        /// </summary>
        /// <param name="id">media id</param>
        /// <param name="filter">search filter (null to search all (well, the in-scope) media)</param>
        /// <param name="flags">flags that modify the search</param>
        /// <returns></returns>
        MediaSearchHistoryResult SearchMediaHistory(MediaId id, Query filter, MediaSearchFlags flags);




        /// <summary>
        /// Update the media's properties.
        /// </summary>
        /// <param name="mid">media Id</param>
        /// <param name="mp">new media properties</param>
        /// <returns>media details</returns>
        MediaInfo UpdateProperties(MediaId mid, MediaProperties mp);
        /// <summary>
        /// Overload of UpdateProperties that also takes the ids of access requests to remove while
        /// the properties are updated. The ids are Guids, the same type that SendAccessRequest
        /// returns for a request it sends to the author. The interface does not say what happens to
        /// an id that matches no request, or whether a null array is treated like an empty one, so
        /// callers should not rely on either case.
        /// </summary>
        MediaInfo UpdateProperties(MediaId mid, MediaProperties mp, Guid[] requestsToDelete);


        /// <summary>
        /// Sets a new media status.
        /// </summary>
        /// <param name="mid">media id</param>
        /// <param name="status">new status</param>
        /// <returns>media information</returns>
        MediaInfo SetMediaStatus(MediaId mid, MediaStatus status);

        /// <summary>
        /// Requests account deletion.
        /// </summary>
        /// <param name="deletionRequest">details of the account deletion request</param>
        /// <returns>effective deletion date or null if account is not going to be deleted</returns>
        DateTime? RequestDeletion(AccountDeletionRequest deletionRequest);

        /// <summary>
        /// Get an update of the user's settings and policies.
        /// </summary>
        /// <param name="previousVersion">known version of the settings (either one sent by the service earlier or one obtained during </param>
        /// <param name="activePolicyIds"></param>
        /// <returns></returns>
        SynchronisationUpdate Synchronize(SynchronisationVersion previousVersion, string[] activePolicyIds);

        /// <summary>
        /// Change password.
        /// </summary>
        /// <param name="oldPassword">old password</param>
        /// <param name="newPassword">new password, must satisfy the password policy</param>
        void ChangePassword(SecretSerializerProtected oldPassword, SecretSerializerProtected newPassword);

        /// <summary>
        /// Sends an access request to the author.
        /// </summary>
        /// <remarks>
        /// This may be used to send a request for access to the author of a specific media.
        /// </remarks>
        /// <param name="mid">media id</param>
        /// <param name="message">optional message to the author</param>
        /// <param name="notifyOnDecision">whether to notify of author's decision</param>
        Guid SendAccessRequest(MediaId mid, string message, bool notifyOnDecision);

        /// <summary>
        /// Finds media (without checking accesses).
        /// </summary>
        /// <remarks>
        /// The media will be returned even if the user does not have
        /// access to it.  Access may still be denied.
        /// </remarks>
        /// <param name="id">media id</param>
        /// <param name="components">media information components to return</param>
        /// <returns>media information</returns>
        MediaInfo FindMedia(MediaId id, MediaInfoComponents components);
        /// <summary>
        /// Overload of FindMedia that adds MediaSearchFlags to the lookup, the same flags that
        /// Search and SearchMediaHistory accept. Like the shorter overload, the media is returned
        /// without checking the caller's access, so access may still be denied later. The flag
        /// values start at 1 for None, so a zero value sets no flag at all, not even None.
        /// </summary>
        MediaInfo FindMedia(MediaId id, MediaInfoComponents components, MediaSearchFlags flags);

        /// <summary>
        /// Gets the last call's method name, post, and its response string.
        /// </summary>
        LastCallInformation GetLastCallInformation();
                
        /// <summary>
        /// Ping the server. This is a no-op used to detect server failure
        /// </summary>
        /// <returns>Message indicating that someone is "listening"...</returns>
        string Ping();

        /// <summary>
        /// Deletes the specified media and all of its related data.
        /// </summary>
        /// <param name="mid">The media to delete</param>
        void Delete(MediaId mid);

        /// <summary>
        /// Send a web reply to the sender of the media value
        /// using the word reply in the bottom of the email.
        /// </summary>
        /// <param name="mid">The ID of the media item to reply to</param>
        /// <param name="regInfo">The email and name to put in the from field</param>
        void SendWebReaderLink(MediaId mid, UserRegistrationInfo regInfo);

        /// <summary>
        /// Determines if the server recognises the media ID.
        /// </summary>
        /// <param name="par">Parameter object containing media id and token</param>
        bool IsKnownMedia(IsKnownMediaRequest par);
        /// <summary>
        /// Override the IP address of this client used for ScriptManager processing.
        /// this mechanism should only be used for script manager rules where the
        /// servercan be certain it has a bona-fide source IP address otherwise
        /// the end user's client may be able to masquerade as the servers
        /// if GM/Node is not deployed (or to bypass a script manager rule - there's
        /// no known security exposure at the moment, but it would be prudent to
        /// assume there is one)
        /// </summary>
        string IPAddressOverride { get; set; }

        /// <summary>
        /// Override the time zone of this client used for Script Manager processing.
        /// This mechanism should only be used for Script Manager rules. without
        /// this mechanism the server would have to assume the time zone of this
        /// client is the same as that of the server when evaluating conditions.
        /// </summary>
        TimeSpan TimeZoneOffset { get; set; }

        /// <summary>
        /// Provide access to the reply to URL for this instance of the listener.
        /// </summary>
        string GetWebReplyUrl();

        /// <summary>
        /// Provide access to the reply to URL for this instance of the listener.
        /// </summary>
        string GetWebReplyUrl(string mediaLabel, MediaAccessInfo info, byte[] originalMessageBody);

        /// <summary>
        /// Provide access to the reply to URL for this instance of the listener.
        /// </summary>
        string GetWebReplyUrl(string mediaLabel, MediaAccessInfo info, byte[] originalMessageBody, bool replyAll);

        /// <summary>
        /// Get information about services (such as Web Access).
        /// </summary>
        /// <remarks>
        /// The serviceParameters allow you to provide as much context as certain about
        /// the user who wants access to a service so that the context can be preserved.
        /// You know packages that map to firstAccess have a certain package type -- so
        /// when you redirect the person to the web access site you can pass this type
        /// with a fortifying token.  Web Access should create a client of you will send
        /// that along with the token down which is when GM/Node will create a client of
        /// its own.  For the server-based or Outlook-based version of the key store you
        /// will also need to supply the entity in serviceParameters.  This will cause a
        /// local copy of the key store to be created on the client machine only if there
        /// is no match for the type and security level.  We can certainly help those that
        /// want it to create the key store or we can have the client code be made a bit
        /// more intelligent.  The actual is that if the entity node doesn't exist we can
        /// create one but if the location of an existing entity node is wrong the chances
        /// are that this client doesn't allow change of entity locaiton and we must map
        /// it back.  Then we might add a second one.
        /// </remarks>
        /// <param name="serviceType">Service type</param>
        /// <param name="serviceParameters">Additional service parameters</param>
        /// <returns>Service information</returns>
        ServiceInfo GetService(ServiceType serviceType, ServiceParameters serviceParameters);

        /// <summary>
        /// Get information about the site - the web reader's copyright and also the location of
        /// the portal.
        /// </summary>
        SiteInformation Registration_GetSiteInformation();

        /// <summary>
        /// Create a account
        /// </summary>
        /// <param name="userAccountInfo">The new user's info</param>
        /// <param name="securityQuestions">Questions and answers</param>
        /// <param name="password">Password</param>
        /// <param name="invitation">Specifies an invitation id from the invitation to join email.</param>
        AccountUpdateResult Registration_CreateAccount(UserRegistrationInfo userAccountInfo, SecurityQuestion[] securityQuestions, string password, string invitation, CaptchaInput captchaInput, bool termsAccepted);

        /// <summary>
        /// Get password policy.
        /// </summary>
        PasswordPolicyInfo Registration_GetPasswordPolicy(Guid? organizationId);

        /// <summary>
        /// Get invitation details.
        /// </summary>
        /// <param name="invitation">Invitation id</param>
        InvitationDetails Registration_GetInvitationDetails(string invitation);

        /// <summary>
        /// Determine which users of a partner organisation must be matched from a third party is needed
        /// to gain access a package.
        /// </summary>
        /// <param name="email">Email address for which to check</param>
        /// <returns></returns>
        AdditionalInformationRequired Registration_GetAdditionalInfoRequirements(string email, string countryCode = null);

        /// <summary>
        /// Generate CAPTCHA image.
        /// </summary>
        /// <param name="email">Email address that the CAPTCHA will be used for</param>
        /// <param name="width">Image width in pixels</param>
        /// <param name="height">Image height in pixels</param>
        /// <param name="bmpFormat">Specifies that the image should be returned as a BMP</param>
        /// <returns>Information about the generated image</returns>
        CaptchaInfo Registration_GenerateCaptcha(string email, int width, int height, bool bmpFormat);

        /// <summary>
        /// Request password reset.
        /// </summary>
        AccountUpdateResult Registration_ResetPassword(string email, CaptchaInput captchaInfo);

        /// <summary>
        /// Activate account.
        /// </summary>
        void Registration_Activate(string activationCode, ActivationParameters optParams);

        /// <summary>
        /// Get account activation info.
        /// </summary>
        ActivationInfo Registration_GetActivationInfo(string activationCode);

        /// <summary>
        /// Returns a url that can be used as a simplified uri for logging in.Normally it
        /// would be necessary to POST a user name to GetToken and extract the redirectUrl
        /// from the returned XML, however it is also possible to GET the following type
        /// of URI:
        /// http://server.example/login?email=...&action=login&returnUrl=...
        /// which would have the same effect and cause a redirect.
        /// </summary>
        /// <param name="upn">user's email address or user principal name</param>
        /// <param name="returnUrl">return url</param>
        /// <param name="teKey">an (optional) key to tag the token response with to be subsequently sent to a following service</param>
        /// <returns>Return url</returns>
        string GetLoginUri(string upn, Uri returnUrl = null, SecretSerializerProtected teKey = null);

        /// <summary>
        /// Issues a token.
        /// </summary>
        string GetToken(TokenRequest request);

        /// <summary>
        /// Issues a token.
        /// </summary>
        string GetTokenVia(TokenRequest request, string via);

        /// <summary>
        /// Verifies the token and returns verified information asserted in the token.
        /// </summary>
        /// <param name="token">token</param>
        /// <returns>information obtained from the token</returns>
        TokenInfo VerifyToken(string token);

        /// <summary>
        /// Issues an authentication ticket.
        /// </summary>
        byte[] GetTicket(string nonce, string serviceName, string returnUrl);

        /// <summary>
        /// Issues an authentication ticket.
        /// </summary>
        byte[] GetTicketVia(string nonce, string serviceName, string returnUrl, string via);

        /// <summary>
        /// Get user details.
        /// </summary>
        UserBriefDetails GetUserDetails();

        /// <summary>
        /// Gets user access settings.
        /// </summary>
        UserAccessSettings GetUserAccessSettings();

        /// <summary>
        /// Sets user access settings.
        /// </summary>
        void SetUserAccessSettings(UserAccessSettings settings);

        /// <summary>
        /// Which accounts can be proxies of this user.
        /// </summary>
        UserAccountInfo[] CanBeProxyOf();

        /// <summary>
        /// Logout all devices.
        /// </summary>
        void Logout();

        /// <summary>
        /// Logout the specified devices.
        /// </summary>
        void Logout(string[] deviceIds);

        /// <summary>
        /// List all sign-in sessions and device types.
        /// </summary>
        DeviceInfo[] ListDevices();

        /// <summary>
        /// Exchange SAML token for a hello token.
        /// </summary>
        string ExchangeSamlAssertion(byte[] samlToken, TokenRequest request);

        /// <summary>
        /// Search subordinate accounts.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="top"></param>
        /// <param name="skip"></param>
        /// <remarks>
        /// The filter is expressed with the Oasis SPML v2 or the Hash Algorithm v3
        /// schema.  For well known fields a schema is provided, for additional directory
        /// attributes an extensibility schema is provided.
        /// </remarks>
        SubordinateAccountSearchResult SubordinateAccountSearch(byte[] filter = null, int? top = null, int? skip = null);
    }
}
