using System;

namespace Obrabex.libraries.OutlookDeveloperFramework.Contracts
{
    /// <summary>Gives the handle of the host's active window, used as owner of sign-in dialogs.</summary>
    public interface IActiveWindowNotify
    {
        IntPtr ActiveOutlookWindow();
    }
}
