/*
 * Lists every COM add-in known to the running Outlook application as a model holding ProgId,
 * description and Connect flag. The COMAddIns collection is wrapped for COM cleanup, so the list
 * is filled completely inside the using block before the collection is released.
 */
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Microsoft.Office.Core;
using System.Collections.Generic;
using Models = Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class OutlookComAddInProvider : IOutlookComAddInProvider
    {
        public IEnumerable<Models.OutlookComAddIn> GetOutlookComAddIns()
        {
            var addInCol = new List<Models.OutlookComAddIn>();
            using (var COMAddIns = Globals.SwitchAddin.Application.COMAddIns.WithComCleanup())
            {
                foreach (COMAddIn comAddIn in COMAddIns.Resource)
                {
                    addInCol.Add(new Models.OutlookComAddIn(comAddIn.ProgId, comAddIn.Description, comAddIn.Connect));
                }
            }
            return addInCol;
        }
    }
}
