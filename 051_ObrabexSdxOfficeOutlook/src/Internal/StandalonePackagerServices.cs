/*
 * Serves a packager from a standalone session: it mints media IDs, creates encryption keys and
 * persists them to the session key store, grants package access either anonymously or through the
 * session, queues package registration as a session task, and sends access requests while online.
 * Session state comes from the IEsiSession passed in; uploads are refused outright.
 */
using System;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Package;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.PackageProcessor;
using ServiceConnection = Obrabex.Sdx.ClientServer.CSLib.ServiceConnection;
using Obrabex.ControlLibraries.DynamicTextControl;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal sealed class StandalonePackagerServices : IPackagerServices
    {
        // The legacy code reads the text resources through this static name; it is the registered reader.
        private static Obrabex.ControlLibraries.DynamicTextControl.Contract.IObrabexFileReader ObrabexFileReader => CommonServiceLocator.ServiceLocator.Current.GetInstance<Obrabex.ControlLibraries.DynamicTextControl.Contract.IObrabexFileReader>();

        private readonly IEsiSession _session;
        private readonly IKeyConfig _keyConfig;
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;
        private readonly Common.Diagnostics.ITraceSource<AddinEventIds> _trace;

        public StandalonePackagerServices(IEsiSession session, IKeyConfig keyConfig,
            IDialogMessageCoordinator dialogMessageCoordinator)
        {
            _session = session;
            _keyConfig = keyConfig;
            _dialogMessageCoordinator = dialogMessageCoordinator;
        }

        /// <summary>
        /// Each call makes a fresh random MediaGuid; organization and server name are read from the
        /// session's policies and query results at call time.
        /// </summary>
        public MediaId GetMediaId()
        {
            return new MediaId()
            {
                MediaGuid = Guid.NewGuid(),
                OrganizationId = _session.Policies().UserAccountInfo.OrganizationId,
                ServerName = _session.Query().PolicyAuthenticationServer
            };
        }

        /// <summary>
        /// The new key is stored under keyIdentifier with null restrictions, the whole key
        /// collection is then written to the key store, and a copy is returned because the
        /// generated key is disposed when the using block ends.
        /// </summary>
        public Secret GetEncryptionKey(KeyIdentifier keyIdentifier, EncryptionAlgorithm algorithm)
        {
            using (Secret key = EncryptionKeyHelper.GeneratePackedKey(algorithm))
            {
                _keyConfig.KeyCollection.Add(keyIdentifier, key, null);
                _keyConfig.KeyCollection.SetRestrictions(keyIdentifier, null, true);
                _session.Perform().KeyStoreWrite(_keyConfig.KeyCollection);
                return key.Copy();
            }
        }

        /// <summary>
        /// The anonymous path may return null when access is denied or unavailable; the other path
        /// hands the request to a Package built on this session.
        /// </summary>
        public MediaAccessInfo AccessPackage(MediaAccessRequest request, bool anonymousAccess)
        {
            return anonymousAccess
                ? AccessAnonymous(request)
                : new Package.Package(_session).AccessPackage(request, false);
        }

        public string GetSentPackagesUrl()
        {
            // On any failure the error is shown in a dialog and traced, and an empty string is
            // returned, so callers must treat empty as no URL.
            try
            {
                return _session.Services().GetService(ServiceType.Sender, null).ServiceLocation;
            }
            catch (Exception ex)
            {
                _dialogMessageCoordinator.ShowError(ObrabexFileReader["DialogSentPackagesTitle"], ex.Message);
                Globals.SwitchAddin.Trace(AddinEventIds.SentPackagesError, ex);
                return string.Empty;
            }
        }

        public void Register(MediaId mediaId, MediaInfo mediaInfo)
        {
            // Registration is not done here but queued as a session task, flagged to be removed
            // when it completes.
            RegisterPackageTask registerTask = new RegisterPackageTask()
            {
                MediaInfo = mediaInfo,
                RemoveOnComplete = true,
            };

            _session.Tasks().Add(registerTask);
        }

        public void SendAccessRequest(MediaId mediaId, string message, bool notify)
        {
            // Without a live connection this throws InvalidOperationException; the services
            // connection is disposed after the single request.
            if (!_session.SessionStatus().IsConnected)
            {
                throw new InvalidOperationException("Offline mode not supported yet!");
            }

            using (var connection = _session.Services())
            {
                connection.SendAccessRequest(mediaId, message, notify);
            }
        }

        public void StartUpload(MediaInfo mediaInfo, PackageUploadInfo uploadInfo)
        {
            // Always throws NotSupportedException in this mode.
            throw new NotSupportedException("Uploads are currently not supported in standalone mode");
        }

        private MediaAccessInfo AccessAnonymous(MediaAccessRequest request)
        {
            try
            {
                // Opens a separate connection with fixed anonymous credentials and a null first
                // argument, disposed after the one access call.
                using (var svc = new ServiceConnection(null, "anonymous@user", Secret.FromString("anonymous")))
                {
                    return svc.AccessMediaEx(request);
                }
            }
            catch (AccessDeniedException ex)
            {
                // Only OTP-required and captcha-failure denials propagate to the caller; any other
                // denial or exception falls through to return null.
                if (ex.Reason == AccessDenialReason.OtpRequired ||
                    ex.Reason == AccessDenialReason.CaptchaRulesFailure)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                // Anonymous access wasn't available
            }

            return null;
        }
    }
}
