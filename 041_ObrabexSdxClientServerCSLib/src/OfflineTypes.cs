/*
 * Plain data types for offline media access: the records stored inside the offline XML, the result
 * AccessOffline grants, and the exception it throws on refusal.
 */
using System;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.ClientServer.CSLib
{
    [Serializable]
    public class OfflineMediaId
    {
        /// <summary>
        /// Compared with the id of the media being opened; data for another GUID is discarded.
        /// </summary>
        public Guid MediaGuid;
        public Guid? OrganizationId;
        public string ServerName;
    }

    [Serializable]
    public class OfflineUserInfo
    {
        public string UserPrincipalName;
        public string EmailAddress;
        public string DisplayName;
        public string OrganizationName;
        public bool OrganizationNameVerified;
        public string OrganizationCode;
        public string TelephoneNumber;
    }

    [Serializable]
    public class OfflineMediaProperties
    {
        public string Description;
        /// <summary>
        /// Both bounds are checked against the current UTC time in AccessOffline, and null leaves
        /// that side open.
        /// </summary>
        public DateTime? NotBeforeUtc;
        public DateTime? NotAfterUtc;
        /// <summary>Restrictions in their text form (Restriction.ToString()).</summary>
        public string[] Restrictions;
    }

    [Serializable]
    public class OfflinePolicyNote
    {
        /// <summary>
        /// Matched exactly, case-sensitively, against the ids the caller passes as accepted.
        /// </summary>
        public string Id;
        public string Title;
        public string BodyHtml;
        public string AcceptText;
        public string DenyText;
        public bool IsLegacy;
        public bool IsAcceptCacheable;
    }

    /// <summary>What AccessOffline grants: the media key and the stored description.</summary>
    public class OfflineMediaAccessInfo
    {
        public OfflineMediaId Id;
        /// <summary>
        /// AccessOffline hands over the decrypted key and keeps no reference to it.
        /// </summary>
        public Secret Key;
        public string Description;
        public int Sensitivity;
        public string ClassificationDisplayName;
        public string[] Restrictions;
    }

    /// <summary>An offline refusal; FaultSubCode says why, as a server fault would.</summary>
    [Serializable]
    public class OfflineMediaException : Exception
    {
        /// <summary>
        /// In the offline path, policyNoteIds is set only for PolicyNoteMustBeAccepted and is null
        /// otherwise. restrictions is passed on from the stored properties and may be null.
        /// </summary>
        public OfflineMediaException(string message, CPFaultSubCode faultSubCode, string[] policyNoteIds, string[] restrictions)
            : base(message)
        {
            FaultSubCode = faultSubCode;
            PolicyNoteIds = policyNoteIds;
            Restrictions = restrictions;
        }

        public CPFaultSubCode FaultSubCode { get; }

        public string[] PolicyNoteIds { get; }

        public string[] Restrictions { get; }
    }
}
