/*
 * Shows DLP matches with classification and information parts, all fed from one data object once
 * the template is applied. The classification part is hidden when it holds at most one entry.
 */
using System.Windows;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    [TemplatePart(Name = "PART_ClassificationControl", Type = typeof(ClassificationControl))]
    [TemplatePart(Name = "PART_InformationControl", Type = typeof(InformationControl))]
    [TemplatePart(Name = "PART_DlpMatchesControl", Type = typeof(DlpMatchesControl))]
    public class DlpMatchesDialog : ObrabexControl
    {
        private readonly IDlpMatchesData _data;
        
        /// <summary>
        /// Points the default style key at this type so the theme style keyed by DlpMatchesDialog
        /// is used rather than the base control's.
        /// </summary>
        static DlpMatchesDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DlpMatchesDialog), new FrameworkPropertyMetadata(typeof(DlpMatchesDialog)));
        }

        public DlpMatchesDialog(IDlpMatchesData data)
        {
            _data = data;
        }

        public ClassificationControl ClassificationControl { get; set; }
        private DlpMatchesControl DlpMatchesControl { get; set; }
        private InformationControl InformationControl { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ClassificationControl = GetTemplateChild("PART_ClassificationControl") as ClassificationControl;
            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;
            DlpMatchesControl = GetTemplateChild("PART_DlpMatchesControl") as DlpMatchesControl;

            ClassificationControl?.Configure(_data);
            // The list is read after Configure runs. A count of 0 or 1 collapses the part, while a
            // null control or a null list makes the comparison false, so Visibility is never set
            // on a null control.
            if (ClassificationControl?.ClassificationList?.Count <= 1)
            {
                ClassificationControl.Visibility = Visibility.Collapsed;
            }
            InformationControl?.Configure(_data.InfoPanelData);
            DlpMatchesControl?.Configure(_data.Matches);
        }
    }
}
