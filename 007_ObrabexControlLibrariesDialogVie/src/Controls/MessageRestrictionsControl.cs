/*
 * Shows the info panel of a message restrictions dialog by pushing the data given at construction
 * into the template's PART_InformationControl when the template is applied. The TemplatePart
 * attribute declares that part for styling tools.
 */
using System.Windows;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    [TemplatePart(Name = "PART_InformationControl", Type = typeof(InformationControl))]
    public class MessageRestrictionsControl : ObrabexControl
    {
        #region Properties

        private InformationControl InformationControl {get; set;}

        #endregion Properties

        #region Constructors

        private readonly IInformationControlData _data;

        static MessageRestrictionsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageRestrictionsControl), new FrameworkPropertyMetadata(typeof(MessageRestrictionsControl)));
        }

        public MessageRestrictionsControl(IInformationControlData data)
        {
            _data = data;
        }

        #endregion Constructors

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as cast yields null for a missing or wrongly typed part, and the
            // null-conditional call then skips configuration.
            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;
            InformationControl?.Configure(_data);
        }
        #endregion Methods
    }
}
