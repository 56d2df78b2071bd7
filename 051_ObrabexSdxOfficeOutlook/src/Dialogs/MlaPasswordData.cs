/*
 * Data for the password prompt view: the question with its read-only flag, the default answer,
 * hint and validation pattern, plus the info panel and the captured DLP matches, all filled in by
 * DialogService.
 */
using System.Collections.Generic;
using Obrabex.ControlLibraries.DialogViews.Data;
using CoreModel = Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    public class MlaPasswordData : IMlaPasswordData
    {
        public string DefaultAnswer { get; set; }
        public string Hint { get; set; }
        public IInformationControlData InfoPanelData { get; set; }
        public string Question { get; set; }
        public string ValidationPattern { get; set; }
        public bool IsQuestionReadOnly { get; set; }
        public IEnumerable<CoreModel.DlpMatch> CapturedMatches { get; set; }
    }
}
