/*
 * Produces the decrypted header text for a container. It combines the signed-in user's DEM policy,
 * the current local time and option flags drawn from the container and the caller, then asks the
 * container's access info to render the header. An empty string comes back when there is no access
 * info or when rendering throws NullReferenceException.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    using System;
    using Obrabex.Sdx.ClientServer.CommonData;
    using Obrabex.Sdx.ClientServer.CSLib;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using Obrabex.Sdx.ClientServer.CSLib.Extensions;
    using Obrabex.Sdx.Container;
    using Obrabex.Sdx.Office.Outlook.Properties;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
    using Obrabex.Sdx.PackageProcessor;
    using Obrabex.Sdx.Server.Utilities;
    using Obrabex.Libraries.SessionManagement;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;

    internal sealed class DecryptionServices : IDecryptionServices
    {
        private readonly IEsiSession _session;

        public DecryptionServices(IEsiSession session)
        {
            _session = session;
        }

        public string GetDecryptedHeader(IContainerReader containerReader, bool html, bool isMessage)
        {
            // Local time is captured once, before the policy lookup, and the same value is passed
            // to the rendering call.
            var dateTime = DateTime.Now;

            DEMPolicy demPolicy = null;

            // When the user is signed out, the policy stays null and is still passed on for
            // rendering.
            if (_session.SessionStatus().IsSignedIn)
            {
                demPolicy = _session.Policies().GetDemPolicy();
            }

            // Flags accumulate; for example, html true, a verified container and isMessage false
            // give HTML | IntegrityChecked | IsSafeSenderFile.
            var options = GetDecryptedHeaderOptions.None;

            if (html)
            {
                options |= GetDecryptedHeaderOptions.HTML;
            }

            if (containerReader.IntegrityVerified)
            {
                options |= GetDecryptedHeaderOptions.IntegrityChecked;
            }

            if (!isMessage)
            {
                options |= GetDecryptedHeaderOptions.IsSafeSenderFile;
            }

            var accessInfo = containerReader.GetAccessInfo();

            if (accessInfo != null)
            {
                try
                {
                    return accessInfo.GetDecryptedHeader(demPolicy, dateTime, containerReader.PackageLabel, options);
                }
                catch (NullReferenceException noHeaderEx)
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, noHeaderEx.StackTrace);
                }
            }

            return string.Empty;
        }
    }
}
