/*
 * Shows DLP matches through a templated list view part. Configure replaces the contents of the
 * instance's DlpMatchList collection, and OnApplyTemplate exposes the found ListView through
 * DlpMatchesListView.
 */
using System.Linq;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    using Models;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    [TemplatePart(Name = "PART_DlpMatchesList", Type = typeof(ListView))]
    public class DlpMatchesControl : Control
    {
        /// <summary>
        /// The default here is null. The constructor's per-instance collection is what lets
        /// Configure call Clear safely.
        /// </summary>
        public static readonly DependencyProperty DlpMatchListProperty =
            DependencyProperty.Register("DlpMatchList", typeof(ObservableCollection<DlpMatch>), typeof(DlpMatchesControl), new PropertyMetadata(null));

        public DlpMatchesControl()
        {
            SetCurrentValue(DlpMatchListProperty, new ObservableCollection<DlpMatch>());
        }

        public ListView DlpMatchesListView { get; set; }

        public ObservableCollection<DlpMatch> DlpMatchList
        {
            get => (ObservableCollection<DlpMatch>)GetValue(DlpMatchListProperty);
            set => SetValue(DlpMatchListProperty, value);
        }

        /// <summary>
        /// Each call drops the earlier matches and adds the new ones in enumeration order.
        /// </summary>
        public void Configure(IEnumerable<DlpMatch> dlpMatches)
        {
            DlpMatchList.Clear();
            dlpMatches.ToList().ForEach(x => DlpMatchList.Add(x));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This is null when the template has no ListView with this name.
            DlpMatchesListView = GetTemplateChild("PART_DlpMatchesList") as ListView;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Same style lookup as the other controls: a Style keyed by type and type name,
            // applied only when found.
            var resource = (Style)TryFindResource(new ComponentResourceKey(GetType(), GetType().Name));
            if (resource != null)
                Style = resource;
        }
    }
}
