/*
 * Implements IMailProvider with no effect: creating a message does nothing, and the provider
 * always reports itself installed.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.PackageProcessor;
using System.Diagnostics.CodeAnalysis;
#pragma warning disable CS8602
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal sealed class DummyMailProvider : IMailProvider
    {
        #region IMailProvider

        /// <summary>
        /// Every argument is ignored, so no message is created.
        /// </summary>
        public void CreateMessage(MediaId mediaId, RecipientInfo[] recipientInfo, string bcc, string subject, string htmlBody, string plainBody, string attachmentPath)
        {
        }

        public bool IsInstalled()
        {
            return true;
        }

        #endregion
    }
}
#pragma warning restore CS8602
