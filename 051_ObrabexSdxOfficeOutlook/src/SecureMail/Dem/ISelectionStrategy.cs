/*
 * Builds a DemInfo; progress is optional and null when callers omit it.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using Obrabex.Sdx.Office.Outlook.Legacy;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal interface ISelectionStrategy
    {
        DemInfo GenerateDemInfo(ProgressDialogWrapper<ProgressForm> progress = null);
    }
}
