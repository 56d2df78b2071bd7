/*
 * Reads the installed Outlook COM add-ins once and splits them into an enabled list and a disabled
 * list, keeping only the ProgId and description of each. Any exception while reading or converting
 * them becomes an OutlookComAddInRetrievalFault that wraps a BoundaryFault carrying the exception.
 */
using System;
using System.Linq;

using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Functions;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.HealthCentre.Faults;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders
{
    internal sealed class OutlookComAddInInformationDataProvider : IDiagnosticInformationProvider<OutlookComAddInInformationData>
    {
        private readonly IOutlookComAddInProvider _outlookComAddInProvider;

        public OutlookComAddInInformationDataProvider(IOutlookComAddInProvider outlookComAddInProvider)
        {
            _outlookComAddInProvider = outlookComAddInProvider;
        }

        public Result<OutlookComAddInInformationData> GetData()
        {
            try
            {
                // The sequence is read twice below, once for each list.
                var outlookComAddIns = _outlookComAddInProvider.GetOutlookComAddIns();

                // The enabled add-ins form the first argument and the disabled ones the second.
                // Both ToArray calls run inside the try, so an error raised while the sequence is
                // being enumerated is still caught.
                return new OutlookComAddInInformationData(outlookComAddIns
                    .Where(x => x.IsEnabled)
                    .Select(ConvertToOutlookComAddInData)
                    .ToArray(),

                    outlookComAddIns
                    .Where(x => !x.IsEnabled)
                    .Select(ConvertToOutlookComAddInData)
                    .ToArray());
            }
            catch (Exception e)
            {
                return new OutlookComAddInRetrievalFault(FaultSource.Create(), new Core.BoundaryFault(FaultSource.Create(), e));
            }
        }

        /// <summary>
        /// IsEnabled is dropped here because the list an add-in lands in already records it.
        /// </summary>
        private OutlookComAddInData ConvertToOutlookComAddInData(OutlookComAddIn outlookComAddIn)
        {
            return new OutlookComAddInData(outlookComAddIn.ProgId, outlookComAddIn.Description);
        }
    }
}
