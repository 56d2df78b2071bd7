/*
 * Takes an analysis job and launches it over an owner window handle; can also hide its window.
 */
using Obrabex.ControlLibraries.UserDialogs.Factories;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal interface IAnalysisLauncher : ICanHideWindow
    {
        void ConfigureAnalysis(AnalysisLauncher.Job job);
        object Launch(IntPtr ownerWindow);
    }
}
