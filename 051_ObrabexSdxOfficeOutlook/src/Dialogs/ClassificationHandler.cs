/*
 * Serves as both the data source and the button handler for the security-label dialogs. The
 * constructor turns the requested label ids into dialog entries using the policy, picks a default
 * entry and converts the captured matches. OK writes the chosen id into the shared selection
 * parameters and clears ShouldCancel, while Cancel sets it. Both close the host dialog, after
 * which the caller reads ShouldCancel.
 */
using Obrabex.ControlLibraries.DialogViews;
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.ViewHost.Services;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Data and handler class for use in a classification dialog.
	/// </summary>
    internal class ClassificationHandler :
        IEncryptionData,
        IClassificationData,
        IDialogResults<Classification>
    {
        private readonly IShowAsDialog _dialogHost;
        private readonly DEMSelectionParameters _parameters;
        
        #region Constructor

        public ClassificationHandler(SecurityLabelRequestException securityLabelException,
                                     DEMSelectionParameters parameters,
                                     ClassificationPolicy policy,
                                     IShowAsDialog dialogHost,
                                     IInformationControlData infoPanelData)
        {
            _parameters = parameters;
            _dialogHost = dialogHost;
            InfoPanelData = infoPanelData;
            PopulateClassifications(securityLabelException.Details, policy);
            CapturedMatches = securityLabelException.CapturedMatches.ToDlpMatches().ToDialogMatches();
            // Starts as cancelled, so a dialog closed without OK reports a cancel.
            ShouldCancel = true;
        }

        #endregion

        #region Data

        public IEnumerable<DlpMatch> CapturedMatches { get; }
        public IEnumerable<Classification> Classifications { get; set; }
        public string DefaultClassificationId { get; set; }
        public IInformationControlData InfoPanelData { get; set; }
        public bool ShouldCancel { get; set; }

        #endregion

        #region Methods

        public void CancelClick(Classification result)
        {
            ShouldCancel = true;
            _dialogHost.CloseDialog();
        }

        public void OkClick(Classification result)
        {
            ShouldCancel = false;
            // The selection parameters object belongs to the caller, which sees the chosen label
            // id through it after the dialog returns.
            _parameters.SecurityLabelId = result.Id;
            _dialogHost.CloseDialog();
        }

        private void PopulateClassifications(RequestSecurityLabelDetails details, ClassificationPolicy policy)
        {
            var classifications = new List<Classification>();

            // Each requested id is matched to a policy label ignoring case, and the request order
            // is kept. Ids the policy lacks yield null and are dropped below, and a repeated id
            // gives a repeated entry.
            foreach (var securityLabel in details.SecurityLabelIds.Select(label => policy.Labels.FirstOrDefault(x => x.Id.Equals(label, System.StringComparison.OrdinalIgnoreCase))))
            {
                if (securityLabel != null)
                {
                    classifications.Add(new Classification
                    {
                        Image = securityLabel.Icon32.ToBitmapSource(),
                        Name = securityLabel.Name,
                        Description = securityLabel.Description,
                        Id = securityLabel.Id
                    });
                }
            }

            Classifications = classifications;

            // SelectedIndex indexes SecurityLabelIds, so the default is looked up by id in the
            // filtered list.
            if (details.SelectedIndex > -1)
            {
                // Example: ids [A, B, C], a policy without B, and SelectedIndex 2. The filtered
                // list is [A, C], so C is found by lookup; had C been dropped, no default would be
                // set. An index past the end gives null and also sets no default.
                var selectedId = details.SecurityLabelIds.ElementAtOrDefault(details.SelectedIndex);
                var selected = classifications.FirstOrDefault(x => x.Id.Equals(selectedId, System.StringComparison.OrdinalIgnoreCase));
                if (selected != null)
                {
                    DefaultClassificationId = selected.Id;
                }
            }
        }

        #endregion
    }
}
