/*
 * Shared types for opening a package. A request names the media and where it lies, and progress
 * states and failure reasons describe the attempt. Two exceptions carry a reason or a gateway
 * status. Three event-argument classes let the opener ask a handler for an offline password, a
 * sign-in and acceptance of policy notes, and each handler answers by setting a property.
 */
using System;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.Common
{
    public enum MountMedium
    {
        Switch,
        Udf
    }

    /// <summary>A package to open: its media id, where it lies, and the offline data a disc carries.</summary>
    public class MountRequest
    {
        public MediaId Id { get; set; }
        public MountMedium Medium { get; set; }
        public byte[] OfflineData { get; set; }
    }

    public enum ContainerOpenState
    {
        Unknown,
        ConnectingToGateway,
        GatewayScanning
    }

    public enum ContainerOpenFailureReason
    {
        ContainerCorrupt,
        FailedToConnectToGateway
    }

    public class ContainerOpenException : Exception
    {
        /// <summary>
        /// The setter is private, so the reason is fixed once the constructor runs.
        /// </summary>
        public ContainerOpenFailureReason Reason { get; private set; }

        public ContainerOpenException(ContainerOpenFailureReason reason, string message, Exception inner)
            : base(message, inner)
        {
            Reason = reason;
        }
    }

    public class OpenEnvelopeException : Exception
    {
        public EnvelopeStatus Status { get; private set; }

        /// <summary>
        /// The status is added to the message through its ToString.
        /// </summary>
        public OpenEnvelopeException(EnvelopeStatus status)
            : base("The gateway did not release the envelope: " + status)
        {
            Status = status;
        }
    }

    /// <summary>Asks for the offline password; the handler sets Password, which Dispose releases.</summary>
    public class OfflineAccessEventArgs : EventArgs, IDisposable
    {
        public SDXParameters Parameters { get; private set; }
        public MediaOfflineInformation OfflineInformation { get; private set; }
        /// <summary>
        /// Set by the handler. The args then own the secret, and Dispose destroys it.
        /// </summary>
        public Secret Password { get; set; }

        public OfflineAccessEventArgs(SDXParameters parameters, MediaOfflineInformation offlineInformation)
        {
            Parameters = parameters;
            OfflineInformation = offlineInformation;
        }

        /// <summary>
        /// Disposes the password and sets it to null, so calling Dispose a second time does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (Password != null)
                Password.Dispose();
            Password = null;
        }
    }

    public class UserSignInEventArgs : EventArgs
    {
        public MediaOfflineInformation OfflineInformation { get; private set; }
        /// <summary>
        /// Set by the handler to report whether sign-in finished.
        /// </summary>
        public bool Completed { get; set; }

        public UserSignInEventArgs(MediaOfflineInformation offlineInformation)
        {
            OfflineInformation = offlineInformation;
        }
    }

    /// <summary>The handler sets Accepted to the ids of the notes the user accepted.</summary>
    public class ProcessPolicyNotesEventArgs : EventArgs
    {
        public PolicyNote[] Required { get; private set; }
        /// <summary>
        /// Stays null until a handler sets it.
        /// </summary>
        public string[] Accepted { get; set; }

        public ProcessPolicyNotesEventArgs(PolicyNote[] required)
        {
            Required = required;
        }
    }
}
