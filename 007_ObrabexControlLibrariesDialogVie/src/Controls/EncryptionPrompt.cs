/*
 * Feeds one encryption data object to three template parts: the whole object to the classification
 * part, its info panel data to the information part and its captured matches to the DLP matches
 * part. This happens in OnApplyTemplate, and any part missing from the template is skipped.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    [TemplatePart(Name = "PART_InformationControl", Type = typeof(InformationControl))]
    [TemplatePart(Name = "PART_ClassificationControl", Type = typeof(ClassificationControl))]
    [TemplatePart(Name = "PART_DlpMatchesControl", Type = typeof(DlpMatchesControl))]
    public class EncryptionPrompt : ObrabexControl
    {
        /// <summary>
        /// No CLR wrapper is declared for this property. Its default collection is one instance
        /// shared by every EncryptionPrompt that never sets the value.
        /// </summary>
        public static readonly DependencyProperty CaptureMatchesListProperty =
            DependencyProperty.Register("CaptureMatchesList", typeof(ObservableCollection<DlpMatch>), typeof(EncryptionPrompt),
                new PropertyMetadata(new ObservableCollection<DlpMatch>()));

        private readonly IEncryptionData _encryptionData;

        public EncryptionPrompt(IEncryptionData encryptionData)
        {
            _encryptionData = encryptionData;
        }

        /// <summary>
        /// Overriding the default style key makes WPF look up a theme style keyed by
        /// EncryptionPrompt.
        /// </summary>
        static EncryptionPrompt()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EncryptionPrompt), new FrameworkPropertyMetadata(typeof(EncryptionPrompt)));
        }

        public ClassificationControl ClassificationControl { get; set; }
        private InformationControl InformationControl { get; set; }
        private DlpMatchesControl DlpMatchesControl { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ClassificationControl = GetTemplateChild("PART_ClassificationControl") as ClassificationControl;
            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;
            DlpMatchesControl = GetTemplateChild("PART_DlpMatchesControl") as DlpMatchesControl;

            ClassificationControl?.Configure(_encryptionData);
            InformationControl?.Configure(_encryptionData.InfoPanelData);
            DlpMatchesControl?.Configure(_encryptionData.CapturedMatches);
        }
    }
}
