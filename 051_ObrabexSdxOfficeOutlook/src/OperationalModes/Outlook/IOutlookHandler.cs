/*
 * Holds a settable OnClosing callback that is passed the handler itself.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
    internal interface IOutlookHandler
    {
        Action<IOutlookHandler> OnClosing { get; set; }
    }
}
