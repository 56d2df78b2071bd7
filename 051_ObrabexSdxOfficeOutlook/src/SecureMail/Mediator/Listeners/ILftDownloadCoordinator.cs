/*
 * Takes a sequence of LftDownloadInfo and a correlation Guid, and returns a sequence of
 * AttachmentStateEventArgs for the download.
 */
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Lft;
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal interface ILftDownloadCoordinator
    {
        IEnumerable<AttachmentStateEventArgs> DownloadFiles(IEnumerable<LftDownloadInfo> files, Guid correlationId);
    }
}
