/*
 * Holds the classification data given at construction. Once the template is applied, it passes
 * that data to the classification part and its info panel data to the information part, skipping
 * any part the template lacks.
 */
using System.Windows;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    [TemplatePart(Name = "PART_ClassificationControl", Type = typeof(ClassificationControl))]
    [TemplatePart(Name = "PART_InformationControl", Type = typeof(InformationControl))]
    public class ClassificationDialog : ObrabexControl
    {
        private readonly IClassificationData _classificationData;

        public ClassificationControl ClassificationControl { get; set; }
        private InformationControl InformationControl { get; set; }

        public ClassificationDialog(IClassificationData classificationData)
        {
            _classificationData = classificationData;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ClassificationControl = GetTemplateChild("PART_ClassificationControl") as ClassificationControl;
            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;

            ClassificationControl?.Configure(_classificationData);
            // Because of the null-conditional, a missing information part also skips evaluating
            // the argument, so _classificationData.InfoPanelData is only read when that part
            // exists.
            InformationControl?.Configure(_classificationData.InfoPanelData);
        }
    }
}
