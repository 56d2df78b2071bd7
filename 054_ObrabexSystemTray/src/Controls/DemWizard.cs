using System.Linq;
using System.Windows.Forms;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Project;

namespace Obrabex.Sdx.DemLibrary
{
    /// <summary>Finds the data exchange rules that apply to a package.</summary>
    public interface IActiveDemResolver
    {
    }

    /// <summary>Confirms the package's files for the data exchange check; with ShowDemSelectionOnly the file list is left out.</summary>
    public class DemWizard : Form
    {
        private readonly SDXProject _project;

        public DemWizard(SDXProject project, DEMApplication demApp, IActiveDemResolver resolver)
        {
            _project = project;
            Text = "Data exchange (" + demApp + ")";
            Width = 360;
            Height = 260;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(buttons);
            // Enter presses OK and Esc presses Cancel. Each closes the form with that
            // DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// This is read in OnLoad, so it must be set before the form is shown.
        /// </summary>
        public bool ShowDemSelectionOnly { get; set; }

        protected override void OnLoad(System.EventArgs e)
        {
            if (!ShowDemSelectionOnly && _project != null)
            {
                var files = new ListBox { Dock = DockStyle.Fill };
                // The list covers the whole tree, showing only entries that map to a file, by
                // name.
                files.Items.AddRange(_project.RootNode.EntriesRecursive.Where(n => n.ToFile() != null).Select(n => (object)n.Name).ToArray());
                Controls.Add(files);
                // Docking lays out from the back, so the Fill list is brought to the front to take
                // the space left above the button panel.
                files.BringToFront();
            }
            base.OnLoad(e);
        }
    }
}
