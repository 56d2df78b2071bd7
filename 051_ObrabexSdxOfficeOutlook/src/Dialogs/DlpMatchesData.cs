/*
 * Plain data for the DLP match views: the matches, the info panel, and the classifications offered
 * as options, which the option-free dialogs leave empty. DialogService never sets
 * DefaultClassificationId.
 */
using System.Collections.Generic;
using Obrabex.ControlLibraries.DialogViews.Data;
using ClassificationModels = Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    internal class DlpMatchesData : IDlpMatchesData, IClassificationData
    {
        public IEnumerable<ClassificationModels.Classification> Classifications { get; set; }
        public string DefaultClassificationId { get; set; }
        public IInformationControlData InfoPanelData { get; set; }
        public IEnumerable<ClassificationModels.DlpMatch> Matches { get; set; }
    }
}
