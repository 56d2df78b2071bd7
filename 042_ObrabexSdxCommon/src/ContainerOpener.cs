/*
 * Opens an encrypted container file for a mount request by first getting media access info, then
 * building a reader over the file. Access is tried anonymously when enabled, then through a
 * sign-in event, then through offline data and a password event, and otherwise through the client
 * services connection; if the service can't be reached, offline access is the fallback. Policy
 * denials raise an event so the caller can accept policy notes, after which access is retried.
 * Containers with envelope data are first sent to a gateway, polled until its scan ends or Cancel
 * is called, and unwrapped with the key it returns.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Project;
using Obrabex.Sdx.Project.Container;

namespace Obrabex.Sdx.Common
{
    /// <summary>
    /// A container state change event argument structure
    /// </summary>
    public class ContainerStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The container state.
        /// </summary>
        public ContainerOpenState State { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="ContainerStateChangeEventArgs" /> type.
        /// </summary>
        /// <param name="state">The state to persist.</param>
        public ContainerStateChangeEventArgs(ContainerOpenState state)
        {
            State = state;
        }
    }
    /// <summary>
    /// Each open writes _accessInfo, _reader, _parameters and _envelopeData, which later steps and
    /// the public properties read, so these fields are shared state across one open.
    /// </summary>
    public class ContainerOpener
    {
        private ContainerOpenState _state;
        /// <summary>
        /// Starts as an empty instance so the IsEmpty checks work when the Switch path keeps it
        /// rather than replacing it; ReadContainerInfo attaches this same object to the container
        /// as its extension handler.
        /// </summary>
        private MediaOfflineInformation _offlineInformation = new MediaOfflineInformation();
        private MediaAccessInfo _accessInfo;
        private readonly IClientServices _serviceConnection;
        private IContainerReader _reader;
        private byte[] _envelopeData;
        private SDXParameters _parameters;
        /// <summary>
        /// _cancelEvent cuts the gateway polling wait short; _cancelled lets the code after the
        /// loop tell a cancel apart from a normal end of polling.
        /// </summary>
        private readonly ManualResetEvent _cancelEvent = new ManualResetEvent(false);
        private bool _cancelled;

        public event EventHandler<ContainerStateChangeEventArgs> StateChanged;
        public event EventHandler<OfflineAccessEventArgs> RequestPassword;
        public event EventHandler<ProcessPolicyNotesEventArgs> ProcessPolicyNotes;

        public event EventHandler<UserSignInEventArgs> UserSignIn;
        

        public ContainerOpener(IClientServices services)
        {
            if (services == null)
            {
                throw new ArgumentNullException("services");
            }

            _serviceConnection = services;
        }

        /// <summary>
        /// Leaves its result in Reader and MediaAccessInfo instead of returning it.
        /// approvedPolicies goes into the service request; after a policy denial, the method calls
        /// itself with the policies the handler accepted.
        /// </summary>
        public void OpenContainer(String fileName, MountRequest request,string[] approvedPolicies)
        {
            // Cleared so a Cancel from an earlier open does not abort this one.
            _cancelled = false;
            _cancelEvent.Reset();
            // Set when the offline branch below has already built the reader, so the common step
            // at the end does not build it a second time.
            bool readerOpened = false;

            var accessRequest = new MediaAccessRequest
            {
                MediaId = request.Id,
                AcceptedPolicyIds = approvedPolicies
            };

            // For non-UDF media the reader is built over this stream, so it is not closed on the
            // success path.
            FileStream containerStream = File.OpenRead(fileName);
            try
            {
                // Switch media are read from the stream to fill _parameters and _envelopeData;
                // other media build their offline information from the request's data instead.
                if (request.Medium == MountMedium.Switch)
                {
                    ReadContainerInfo(containerStream);
                }
                else
                {
                    _offlineInformation = new MediaOfflineInformation(request.Id, request.OfflineData);
                }

                // Anonymous access yields null on any failure, and then the UserSignIn handler
                // gets a turn. If sign-in is not completed, the password route is used when
                // offline data exists, and the open is cancelled when it does not. If sign-in
                // completes, _accessInfo stays null and the service connection is asked below.
                if (AttemptAnonymousAccess)
                {
                    _accessInfo = AccessContainerAnonymous(request);

                    if (_accessInfo == null)
                    {
                        var signInArgs = new UserSignInEventArgs(_offlineInformation);
                        OnUserSignIn(signInArgs);

                        if (!signInArgs.Completed)
                        {
                            if (!_offlineInformation.IsEmpty)
                            {
                                _accessInfo = AttemptOfflineAccess();

                                if (_accessInfo != null)
                                {
                                    _reader = (request.Medium == MountMedium.Udf)
                                                  ? ProjectFactory.OpenUDFContainer(fileName,
                                                                                    new KeyManager(_accessInfo.Key))
                                                  : OpenContainer(containerStream);
                                    readerOpened = true;
                                }
                            }
                            else
                            {
                                throw new OperationCanceledException("Sign in was cancelled");
                            }
                        }


                    }
                }

                // Reached when the earlier steps gave nothing or were skipped;
                // AccessDeniedException and WebException from here or from building the reader are
                // handled by the catch blocks below.
                if (_accessInfo == null)
                {
                    _accessInfo = _serviceConnection.AccessPackage(accessRequest);
                }

                if (!readerOpened)
                {
                    // UDF media are opened by file name with a key manager; any other medium goes
                    // through the stream overload.
                    _reader = (request.Medium == MountMedium.Udf)
                                  ? ProjectFactory.OpenUDFContainer(fileName, new KeyManager(_accessInfo.Key))
                                  : OpenContainer(containerStream);
                }
            }
            catch (ContainerCorruptedException ex)
            {
                throw new ContainerOpenException(ContainerOpenFailureReason.ContainerCorrupt, "Package corrupt", ex);
            }
            catch (AccessDeniedException adEx)
            {
                // The required notes are fetched through a tray service connection, not
                // _serviceConnection, and passed to ProcessPolicyNotes. The open restarts only if
                // the handler accepted as many notes as were required: with 2 required, 2 accepted
                // retries and 1 accepted rethrows.
                if (adEx.Reason == AccessDenialReason.PolicyDenied)
                {
                    var service = TrayServiceFactory.CreateService();

                    var policyEventArgs =
                        new ProcessPolicyNotesEventArgs(service.ServiceConnection.GetPolicyNotes(request.Id,
                                                                                                 adEx.
                                                                                                     RequiredPolicyNotes));

                    OnProcessPolicyNotes(policyEventArgs);

                    if (policyEventArgs.Accepted != null &&
                        policyEventArgs.Required.Length == policyEventArgs.Accepted.Length)
                    {
                        // Closed before the retry because the recursive call opens the file again.
                        containerStream.Close();

                        OpenContainer(fileName, request, policyEventArgs.Accepted);
                    }else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
            catch (WebException)
            {
                // can't contact service
                if (_offlineInformation.IsEmpty)
                {
                    containerStream.Close();
                    throw;
                }

                // Offline access stands in for the unreachable service; if it yields null, no
                // reader is built here.
                _accessInfo = AttemptOfflineAccess();

                if (_accessInfo != null)
                {
                    _reader = (request.Medium == MountMedium.Switch)
                                  ? OpenContainer(containerStream)
                                  : ProjectFactory.OpenUDFContainer(fileName, new KeyManager(_accessInfo.Key));
                }
            }
        }

        /// <summary>
        /// Loops until offline access succeeds. A password is asked for only when none is held. A
        /// policy denial keeps the password and retries with the accepted policies, and any other
        /// failure drops the password so the next pass asks again. A null password from the handler
        /// cancels the whole open.
        /// </summary>
        private MediaAccessInfo AttemptOfflineAccess()
        {
            string[] offlinePolicies = null;
            Secret password = null;
            MediaAccessInfo accessInfo;
            
            while (true)
            {
                using (var args = new OfflineAccessEventArgs(_parameters, _offlineInformation))
                {
                    if (password == null)
                    {
                        OnRequestPassword(args);

                        if (args.Password == null)
                        {
                            throw new OperationCanceledException("User cancelled password dialog");
                        }
                        // Copied because args is disposed at the end of each pass; the copy lives
                        // across passes and is disposed after the loop.
                        password = args.Password.Copy();
                    }

                    try
                    {
                        accessInfo = _offlineInformation.AccessOffline(password, offlinePolicies);

                        break;
                    }
                    catch (AccessDeniedException adEx)
                    {
                        if (adEx.Reason == AccessDenialReason.PolicyDenied)
                        {
                            var policyEventArgs =
                                new ProcessPolicyNotesEventArgs(_offlineInformation.GetPolicyNotes(
                                                                    adEx.RequiredPolicyNotes));
                            OnProcessPolicyNotes(policyEventArgs);

                            if (policyEventArgs.Accepted == null ||
                                policyEventArgs.Accepted.Length != policyEventArgs.Required.Length)
                            {
                                throw;
                            }
                            // Remembered so the next pass retries with the same password plus
                            // these policies.
                            offlinePolicies = policyEventArgs.Accepted;
                        }
                        else
                        {
                            password = null;
                        }
                    }
                    catch
                    {
                        // Password probably incorrect.
                        password = null;
                    }
                }
            }
           
            if (password != null)
            {
                password.Dispose();
            }

            return accessInfo;
        }

        public void Cancel()
        {
            // The flag is set before the event is signalled, so the poll loop, once woken, already
            // sees it and throws OperationCanceledException.
            _cancelled = true;
            _cancelEvent.Set();
        }

        /// <summary>
        /// Without envelope data, builds a reader directly over the stream with the access key.
        /// With envelope data, the gateway is polled: the first call runs at once, and while the
        /// status is ScanPending the next wait is RetryAfterUtc minus TimestampUtc. For example, 30
        /// s apart waits 30 s, and a missing retry time waits zero. On success the envelope is
        /// unwrapped and this method recurses on the inner stream, after ReadContainerInfo has
        /// reloaded its envelope data.
        /// </summary>
        private IContainerReader OpenContainer(Stream containerStream)
        {
            // Rewound because ReadContainerInfo has already read from this stream.
            containerStream.Position = 0;
            var keyManager = new KeyManager(_accessInfo.Key);

            if (_envelopeData != null)
            {
                EnvelopeInfo envelopeInfo = null;
                State = ContainerOpenState.ConnectingToGateway;

                for (TimeSpan delay = TimeSpan.Zero; !_cancelEvent.WaitOne(delay, false); )
                {
                    try
                    {
                        // Only a disposable copy is unprotected, so the stored key stays
                        // protected.
                        using (var keyCopy = _accessInfo.Key.Copy())
                        {
                            keyCopy.Unprotect();

                            envelopeInfo = _serviceConnection.Gateway_GetEnvelopeInfo(_envelopeData, keyCopy.ToArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ContainerOpenException(ContainerOpenFailureReason.FailedToConnectToGateway,
                            "Gateway error", ex);
                    }

                    // Any status other than ScanPending ends polling; only Success is accepted
                    // below.
                    if(envelopeInfo.Status != EnvelopeStatus.ScanPending)
                        break;

                    State = ContainerOpenState.GatewayScanning;

                    var sleepTime = envelopeInfo.RetryAfterUtc.HasValue
                        ? envelopeInfo.RetryAfterUtc.Value - envelopeInfo.TimestampUtc
                        : TimeSpan.Zero;

                    delay = sleepTime;
                }

                // cancelled
                if (_cancelled)
                {
                    throw new OperationCanceledException();
                }

                if (envelopeInfo != null && envelopeInfo.Status == EnvelopeStatus.Success)
                {
                    var sdxKey = Secret.FromByteArray(envelopeInfo.EnvelopeKey).Protect();

                    try
                    {
                        Stream unwrappedContainer = ContainerFactory.OpenEnvelope(sdxKey, containerStream, true);

                        ReadContainerInfo(unwrappedContainer);

                        return OpenContainer(unwrappedContainer);
                    }
                    finally
                    {
                        if (sdxKey != null)
                        {
                            sdxKey.Dispose();
                        }
                    }
                }

                // Any final status other than Success becomes an OpenEnvelopeException carrying
                // that status.
                throw new OpenEnvelopeException(envelopeInfo.Status);
            }

            return ProjectFactory.CreateReader(containerStream, keyManager);
        }

        /// <summary>
        /// Reads only the package access part of the container. It keeps the parameters for the
        /// password event and the envelope data for the gateway step, with _offlineInformation
        /// attached as the extension handler during the read.
        /// </summary>
        private void ReadContainerInfo(Stream stream)
        {
            IContainer container = ContainerFactory.Create();
            container.ExtensionHandler = _offlineInformation;

            container.Read(stream, ContainerReadOptions.SDXPackageAccessOnly);
            _parameters = container.SDXParameters;
            _envelopeData = container.EnvelopeData;
        }

        private void OnStateChanged(ContainerStateChangeEventArgs args)
        {
            if (StateChanged != null)
            {
                StateChanged(this, args);
            }
        }

        private void OnRequestPassword(OfflineAccessEventArgs args)
        {
            if (RequestPassword != null)
            {
                RequestPassword(this, args);
            }
        }

        private void OnUserSignIn(UserSignInEventArgs args)
        {
            if (UserSignIn != null)
            {
                UserSignIn(this, args);
            }
        }

        private void OnProcessPolicyNotes(ProcessPolicyNotesEventArgs args)
        {
            if (ProcessPolicyNotes != null)
            {
                ProcessPolicyNotes(this, args);
            }

        }

        #region Properties

        public IContainerReader Reader
        {
            get { return _reader; }
        }

        public MediaAccessInfo MediaAccessInfo
        {
            get { return _accessInfo; }
        }

        public ContainerOpenState State
        {
            get
            {
                return _state;
            }
            private set
            {
                // StateChanged fires only on a real change, so GatewayScanning set again on each
                // polling pass is reported once.
                if (_state != value)
                {
                    _state = value;

                    OnStateChanged(new ContainerStateChangeEventArgs(value));
                }
            }
        }

        /// <summary>
        /// When false, OpenContainer skips the anonymous and sign-in steps and asks the service
        /// connection first.
        /// </summary>
        public bool AttemptAnonymousAccess { get; set; }

        #endregion

        /// <summary>
        /// Uses a short-lived connection with fixed anonymous credentials; any exception yields
        /// null, which sends OpenContainer on to sign-in.
        /// </summary>
        private static MediaAccessInfo AccessContainerAnonymous(MountRequest request)
        {
            using (var service = new ServiceConnection(null, "anonymous@user", Secret.FromString("anonymous")))
            {
                try
                {
                    return service.AccessMedia(request.Id);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
