/*
 * Two states for an access request, Pending (0) and Processed (1).
 */
using GalaSoft.MvvmLight;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
    public enum AccessRequestInfoState
    {
        Pending,
        Processed
    }
}
