/*
 * Immutable outcome of DLP processing: an optional DEM info and optional expansion results, each
 * wrapped in Maybe.
 */
using System;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal sealed class DlpProcessingResult
    {
        internal DlpProcessingResult(
            Maybe<DemInfo> demInfo,
            Maybe<ExpansionResults> expansionResults)
        {
            // The Maybe wrappers themselves must be non-null; absence is expressed as None, not as
            // null.
            DemInfo = demInfo ?? throw new ArgumentNullException(nameof(demInfo));
            ExpansionResults = expansionResults ?? throw new ArgumentNullException(nameof(expansionResults));
        }

        internal Maybe<DemInfo> DemInfo { get; }

        internal Maybe<ExpansionResults> ExpansionResults { get; }
    }
}
