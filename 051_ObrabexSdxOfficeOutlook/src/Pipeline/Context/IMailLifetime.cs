/*
 * Creates an IMailComposeContext for an Outlook mail.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    public interface IMailLifetime
    {
        IMailComposeContext CreateOutlookContext();
    }
}
