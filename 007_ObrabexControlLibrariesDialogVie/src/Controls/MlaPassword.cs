/*
 * Hosts the DLP match list and info panel of the MlaPassword dialog. It finds both parts in its
 * template and configures each from the data given at construction. Each part is filled
 * separately, so a missing part doesn't stop the other.
 */
using System.Windows;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    [TemplatePart(Name = "PART_InformationControl", Type = typeof(InformationControl))]
    [TemplatePart(Name = "PART_DlpMatchesControl", Type = typeof(DlpMatchesControl))]
    public class MlaPassword : ObrabexControl
    {
        #region Properties

        private DlpMatchesControl DlpMatchesControl { get; set; }

        private InformationControl InformationControl { get; set; }

        #endregion Properties

        #region Constructors

        private readonly IMlaPasswordData _data;

        static MlaPassword()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MlaPassword), new FrameworkPropertyMetadata(typeof(MlaPassword)));
        }

        public MlaPassword(IMlaPasswordData data)
        {
            _data = data;
        }

        #endregion Constructors

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            DlpMatchesControl = GetTemplateChild("PART_DlpMatchesControl") as DlpMatchesControl;
            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;

            // The null-conditional also skips evaluating the argument, so _data is read only for
            // parts that exist.
            DlpMatchesControl?.Configure(_data.CapturedMatches);
            InformationControl?.Configure(_data.InfoPanelData);
        }

        #endregion Methods
    }
}
