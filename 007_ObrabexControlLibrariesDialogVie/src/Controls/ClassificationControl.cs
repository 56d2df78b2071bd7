/*
 * Shows a list of classifications in a templated combo box and preselects a default entry.
 * Configure fills the list and stores the default id. OnApplyTemplate then finds the combo box
 * part and selects the entry whose Id matches. Because the selection happens only when the
 * template is applied, Configure has to run before that point for the default to be chosen.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    using Models;
    using System.Collections.ObjectModel;

    [TemplatePart(Name = "PART_ClassificationComboBox", Type = typeof(ComboBox))]
    public class ClassificationControl : Control
    {
        /// <summary>
        /// The metadata default is one collection shared by every instance, so the constructor
        /// gives each control its own.
        /// </summary>
        public static readonly DependencyProperty ClassificationListProperty =
            DependencyProperty.Register("ClassificationList", typeof(ObservableCollection<Classification>), typeof(ClassificationControl), new PropertyMetadata(new ObservableCollection<Classification>()));

        private string _defaultClassificationId;

        public ClassificationControl()
        {
            SetCurrentValue(ClassificationListProperty, new ObservableCollection<Classification>());
        }

        public ObservableCollection<Classification> ClassificationList
        {
            get => (ObservableCollection<Classification>)GetValue(ClassificationListProperty);
            set => SetValue(ClassificationListProperty, value);
        }

        /// <summary>
        /// This reads the combo box found in OnApplyTemplate, so it only has a value once the
        /// template has been applied.
        /// </summary>
        public Classification SelectedClassification => ClassificationComboBox.SelectedItem as Classification;

        private ComboBox ClassificationComboBox { get; set; }

        public void Configure(IClassificationData classificationData)
        {
            ClassificationList.Clear();
            // The existing collection is refilled in place rather than replaced, so bindings to
            // ClassificationList keep the same instance.
            classificationData.Classifications.ToList().ForEach(x => ClassificationList.Add(x));
            _defaultClassificationId = classificationData.DefaultClassificationId;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ClassificationComboBox = GetTemplateChild("PART_ClassificationComboBox") as ComboBox;
            // Preselection depends on the default id that Configure already stored.
            SelectClassification();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Looks for a Style keyed by this control's type and type name, and assigns it only
            // when one is found.
            var resource = (Style)TryFindResource(new ComponentResourceKey(GetType(), GetType().Name));
            if (resource != null)
                Style = resource;
        }

        private void SelectClassification()
        {
            // A null id leaves the selection as it is. An id with no match sets SelectedItem to
            // null, which clears the selection.
            if (_defaultClassificationId != null)
                ClassificationComboBox.SelectedItem = ClassificationList.FirstOrDefault(c => c.Id == _defaultClassificationId);
        }
    }
}
