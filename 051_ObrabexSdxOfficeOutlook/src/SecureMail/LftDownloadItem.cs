/*
 * Pairs the event arguments of an attachment download with a file name; the constructor sets both,
 * and either can be reassigned later.
 */
using Obrabex.ControlLibraries.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.SecureMail;

internal class LftDownloadItem
{
    public LftDownloadItem(DownloadAttachmentEventArgs downloadAttachmentEventArgs, string filename)
    {
        DownloadAttachmentEventArgs = downloadAttachmentEventArgs;
        Filename = filename;
    }

    public DownloadAttachmentEventArgs DownloadAttachmentEventArgs { get; set; }

    public string Filename { get; set; }
}
