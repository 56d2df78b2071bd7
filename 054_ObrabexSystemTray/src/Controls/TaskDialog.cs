using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obrabex.Sdx.ControlsLibrary.TaskDialog
{
    public enum TaskDialogIcon
    {
        None,
        Information,
        Warning,
        Error
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(int id, string text)
        {
            Id = id;
            Text = text;
        }

        public int Id { get; private set; }
        public string Text { get; private set; }
    }

    /// <summary>A task dialog drawn with Windows Forms; ShowDialog returns the id of the button pressed as a DialogResult.</summary>
    public class SdxTaskDialog
    {
        private readonly TaskDialogIcon _icon;
        private readonly string _title;
        private readonly string _instruction;

        public SdxTaskDialog(TaskDialogIcon icon, string title, string instruction)
        {
            _icon = icon;
            _title = title;
            _instruction = instruction;
            Buttons = new List<TaskDialogButton>();
            FormStartPosition = FormStartPosition.CenterParent;
        }

        public List<TaskDialogButton> Buttons { get; private set; }
        public FormStartPosition FormStartPosition { get; set; }
        /// <summary>Buttons stacked full width, one under the other, instead of in a row.</summary>
        public bool UseCommmandLinks { get; set; }
        public bool ShowInTaskbar { get; set; }

        public DialogResult ShowDialog(IWin32Window parent)
        {
            using (var form = new Form())
            {
                form.Text = _title;
                form.StartPosition = FormStartPosition;
                form.ShowInTaskbar = ShowInTaskbar;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = false;
                // The height grows by 36 per button even in a row: three buttons give 60 + 3 × 36
                // = 168.
                form.ClientSize = new Size(380, 60 + Buttons.Count * 36);
                var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = UseCommmandLinks ? FlowDirection.TopDown : FlowDirection.LeftToRight, Padding = new Padding(8) };
                var label = new Label { Text = _instruction, AutoSize = false, Width = 360, Height = 40 };
                // Only Information gets an image; Warning and Error show none.
                if (_icon == TaskDialogIcon.Information)
                    label.Image = SystemIcons.Information.ToBitmap();
                label.ImageAlign = ContentAlignment.MiddleLeft;
                label.TextAlign = ContentAlignment.MiddleRight;
                panel.Controls.Add(label);
                // Forms accept only the standard DialogResult values, so the id pressed is kept aside.
                int pressed = (int)DialogResult.Cancel;
                foreach (var button in Buttons)
                {
                    // Stacked buttons take the label's full width of 360; row buttons take 120.
                    var control = new Button { Text = button.Text, Width = UseCommmandLinks ? 360 : 120, Height = 30 };
                    // The id is copied per iteration, so each handler keeps its own button's id.
                    int id = button.Id;
                    // Setting DialogResult closes the modal form, and OK here only ends
                    // ShowDialog.
                    control.Click += (s, e) => { pressed = id; form.DialogResult = DialogResult.OK; };
                    panel.Controls.Add(control);
                }
                form.Controls.Add(panel);
                form.ShowDialog(parent);
                // A button with id 101 comes back as (DialogResult)101. Closing without pressing a
                // button returns Cancel.
                return (DialogResult)pressed;
            }
        }
    }
}
