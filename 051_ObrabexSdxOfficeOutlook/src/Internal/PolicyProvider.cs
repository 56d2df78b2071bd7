/*
 * Answers the add-in's questions about threat protection and DEM policy from the current session.
 * Every member first asks the session whether the user is signed in and, if not, returns a fixed
 * default. Otherwise it reads the policy from the session again on each call, so nothing is cached
 * and a changed policy shows up on the next call. For the threat protection members, a missing
 * policy gives the same default as being signed out.
 */
using System;
using System.Linq;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal sealed class PolicyProvider : IPolicyProvider
    {
        /// <summary>
        /// The only state held; sign-in status can change during the provider's lifetime, which is
        /// why each member checks it on every call.
        /// </summary>
        private readonly IEsiSession _session;

        public PolicyProvider(IEsiSession session)
        {
            _session = session;
        }

        public string GetRiskBasedProtectionServer()
        {
            if (!_session.SessionStatus().IsSignedIn) { return null; }
            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            // Both the policy and its service location may be null, and either gives null, as does
            // being signed out, so callers must handle a null host.
            return rbpPolicy?.RbpServiceLocation?.IdnHost;
        }

        public bool ShouldPutDlpLog()
        {
            if (!_session.SessionStatus().IsSignedIn) { return false; }
            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            // AuditOptions is tested as flags: only the Targets bit decides, whatever other bits
            // are set alongside it.
            return rbpPolicy != null && rbpPolicy.AuditOptions.HasFlag(RbpAuditOptions.Targets);
        }

        public bool ShouldPutSubject()
        {
            if (!_session.SessionStatus().IsSignedIn) { return false; }
            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            return rbpPolicy != null && rbpPolicy.AuditOptions.HasFlag(RbpAuditOptions.Subject);
        }

        public bool ShouldPutSubjectHash()
        {
            if (!_session.SessionStatus().IsSignedIn) { return false; }
            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            return rbpPolicy != null && rbpPolicy.AuditOptions.HasFlag(RbpAuditOptions.SubjectHash);
        }

        public int ShouldIngest()
        {
            if (!_session.SessionStatus().IsSignedIn) { return 0; }
            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            // The ingest value is passed through as a number, with 0 when signed out or when there
            // is no policy.
            return rbpPolicy?.UserIngest ?? 0;
        }

        public bool ShouldIngestOnSend()
        {
            if (!_session.SessionStatus().IsSignedIn) { return false; }
            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            // Only the exact value 1 turns ingestion on send on; any other number, such as 2,
            // reads as off.
            return rbpPolicy != null && rbpPolicy.IngestionOnSend == 1;
        }

        public TimeSpan IngestionInterval
        {
            get
            {
                // Two minutes is the fallback interval, both when signed out and when there is no
                // policy.
                if (!_session.SessionStatus().IsSignedIn) { return TimeSpan.FromMinutes(2); }
                var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
                return rbpPolicy?.IngestionInterval ?? TimeSpan.FromMinutes(2);
            }
        }

        public string GetIngestionStatus()
        {
            if (!_session.SessionStatus().IsSignedIn) { return null; }
            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            return rbpPolicy?.IngestionStatus;
        }

        public string GetSubjectNormalizationPattern()
        {
            if (!_session.SessionStatus().IsSignedIn) { return null; }
            return _session.Policies().GetThreatProtectionPolicy()?.SubjectNormalizationPattern;
        }

        public TimeSpan TimeOut
        {
            get
            {
                // Thirty seconds is the fallback timeout, both when signed out and when there is
                // no policy.
                if (!_session.SessionStatus().IsSignedIn) { return TimeSpan.FromSeconds(30); }
                var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
                return rbpPolicy?.Timeout ?? TimeSpan.FromSeconds(30);
            }
        }

        public ConfirmSendPolicy GetConfirmSendPolicy()
        {
            if (!_session.SessionStatus().IsSignedIn)
            {
                // Signed out means confirmation is off, with no message and no domain list.
                return new ConfirmSendPolicy(false, null, null);
            }

            var rbpPolicy = _session.Policies().GetThreatProtectionPolicy();
            // No policy gives the same default as signed out.
            if (rbpPolicy == null) { return new ConfirmSendPolicy(false, null, null); }
            // The three confirm-send fields are copied from the policy into one value for the
            // caller.
            return new ConfirmSendPolicy(rbpPolicy.ConfirmSend, rbpPolicy.MsgConfirmSend, rbpPolicy.SendDomainWhiteList);
        }

        public int? GetOpinionBodyLength()
        {
            if (!_session.SessionStatus().IsSignedIn) { return null; }
            return _session.Policies().GetThreatProtectionPolicy()?.OpinionBodyLength;
        }

        public int? GetIngestionBodyLength()
        {
            if (!_session.SessionStatus().IsSignedIn) { return null; }
            return _session.Policies().GetThreatProtectionPolicy()?.IngestionBodyLength;
        }
        
        public bool UserHasCloudUploadDem()
        {
            if (!_session.SessionStatus().IsSignedIn) { return false; }
            // True when any DEM mechanism carries a ServerUpload_DEMConfiguration; an empty
            // mechanism list gives false.
            return _session.Policies().GetDemPolicy().Mechanisms.FirstOrDefault(m => m.Configuration is ServerUpload_DEMConfiguration) != null;
        }
    }
}
