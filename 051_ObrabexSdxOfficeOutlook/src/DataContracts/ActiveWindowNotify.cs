/*
 * Returns the native window handle of Outlook's active explorer: the application comes from the
 * add-in's global entry, and its active explorer is wrapped so that the handle can be read.
 */
using Obrabex.Sdx.Office.Outlook.Internal;
using Microsoft.Office.Interop.Outlook;
using System;
using Obrabex.libraries.OutlookDeveloperFramework.Contracts;
namespace Obrabex.Sdx.Office.Outlook.DataContracts
{
    public class ActiveWindowNotify : IActiveWindowNotify
    {
        public IntPtr ActiveOutlookWindow()
        {
            _Application application = Globals.SwitchAddin.Application;
            Explorer explorer = application.ActiveExplorer();
            OutlookWin32Window outlookWin32Window = new OutlookWin32Window(explorer);
            return outlookWin32Window.Handle;
        }
    }
}
