/*
 * Starts handling a new email from an Outlook display object and returns the SdxExplorerWrapper
 * for a given explorer.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
    internal interface IOutlookManager
    {
        void NewEmail(object outlookDisplay);
        SdxExplorerWrapper GetExplorerWrapper(object explorer);
    }
}
