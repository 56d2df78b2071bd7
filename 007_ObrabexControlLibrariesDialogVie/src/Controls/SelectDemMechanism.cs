using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    [TemplatePart(Name = "PART_MechanismComboBox", Type = typeof(ComboBox))]
    public class SelectDemMechanism : ObrabexControl
    {
        private readonly IMechanismData _mechanismData;

        public ObservableCollection<Mechanism> MechanismList
        {
            get => (ObservableCollection<Mechanism>) GetValue(MechanismListProperty);
            set => SetValue(MechanismListProperty, value);
        }

        /// <summary>
        /// The default collection in this metadata is one instance shared by every
        /// SelectDemMechanism that never sets MechanismList, so the constructor gives each
        /// instance its own collection instead of filling the shared one.
        /// </summary>
        public static readonly DependencyProperty MechanismListProperty =
            DependencyProperty.Register("MechanismList", typeof(ObservableCollection<Mechanism>),
                typeof(SelectDemMechanism), new PropertyMetadata(new ObservableCollection<Mechanism>()));

        private ComboBox MechanismComboBox { get; set; }

        /// <summary>
        /// Null until the template is applied, so reading this before OnApplyTemplate throws; it is
        /// also null when nothing is selected or the item is not a Mechanism.
        /// </summary>
        public Mechanism SelectedMechanism => MechanismComboBox.SelectedItem as Mechanism;

        public SelectDemMechanism(IMechanismData mechanismData)
        {
            _mechanismData = mechanismData;
            // A new collection per instance keeps mechanisms from other instances out of this
            // instance's list before its set is added.
            MechanismList = new ObservableCollection<Mechanism>();
            mechanismData.Mechanisms.ToList().ForEach(x => MechanismList.Add(x));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MechanismComboBox = GetTemplateChild("PART_MechanismComboBox") as ComboBox;
            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;
            // The information part is looked up here although only the combo box is declared as a
            // template part; a template without it simply leaves the panel unconfigured.
            InformationControl?.Configure(_mechanismData.InfoPanelData);
        }

        private InformationControl InformationControl { get; set; }
    }
}
