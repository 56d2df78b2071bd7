/*
 * Displays error information by passing the data given at construction to the
 * PART_InformationControl child of its template once the template is applied. If the template has
 * no part of that name and type, nothing is configured.
 */
using System.Windows;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    public class ErrorDialog : ObrabexControl
    {
        #region Properties

        private InformationControl InformationControl { get; set; }

        #endregion Properties

        #region Constructors

        private readonly IInformationControlData _data;

        static ErrorDialog()
        {
            // Makes the theme style keyed by this type apply to it by default.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ErrorDialog), new FrameworkPropertyMetadata(typeof(ErrorDialog)));
        }

        public ErrorDialog(IInformationControlData data)
        {
            _data = data;
        }

        #endregion Constructors

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;
            InformationControl?.Configure(_data);
        }

        #endregion Methods
    }
}
