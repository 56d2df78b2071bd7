/*
 * Builds the header text shown for a decrypted container. It gathers a single timestamp, the DEM
 * policy and a set of option flags, then passes the formatting to the container's access info. The
 * policy is fetched only for a signed-in session; otherwise null is passed on. Every failure path
 * returns an empty string instead of throwing.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.Extensions;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.PackageProcessor;
#pragma warning disable CS8602
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal sealed class DecryptionTextServices : IDecryptionTextServices
    {
        #region Fields

        private readonly IEsiSession _session;

        #endregion

        #region Constructors

        public DecryptionTextServices(IEsiSession session)
        {
            _session = session;
        }

        #endregion

        #region IDecryptionTextServices

        public string GetDecryptedHeader(IContainerReader containerReader, bool html, bool isMessage)
        {
            // The local time is read once, so the header reflects the moment of this call.
            var dateTime = DateTime.Now;
            DEMPolicy demPolicy = null;
            if (_session.SessionStatus().IsSignedIn)
            {
                demPolicy = _session.Policies().GetDemPolicy();
            }

            var options = GetDecryptedHeaderOptions.None;
            if (html)
            {
                options |= GetDecryptedHeaderOptions.HTML;
            }
            if (containerReader.IntegrityVerified)
            {
                options |= GetDecryptedHeaderOptions.IntegrityCheckPassed;
            }

            // A call for anything other than a single message is flagged as having multiple
            // recipients.
            if (!isMessage)
            {
                options |= GetDecryptedHeaderOptions.MultipleRecipients;
            }

            var info = containerReader.GetAccessInfo();
            // Without access info there is nothing to format, and the empty string is returned.
            if (info != null)
            {
                try
                {
                    return info.GetDecryptedHeader(demPolicy, dateTime, containerReader.PackageLabel, options);
                }
                catch (NullReferenceException exception)
                {
                    // A null dereference inside the formatter is only traced with its stack trace.
                    // The method then falls through to return an empty string.
                    Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.GenericVerbose1, new object[] { exception.StackTrace });
                }
            }
            return string.Empty;
        }

        #endregion
    }
}
#pragma warning restore CS8602
