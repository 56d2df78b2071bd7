using System;
using System.Linq;
using System.Windows.Forms;
using Obrabex.Sdx.Common;
using Obrabex.Sdx.Controls.SharedUI;

namespace Obrabex.Sdx.ControlsLibrary
{
    /// <summary>Asks for the date window of a package and the extra restrictions its provider offers.</summary>
    public class PackageRestrictions : Form
    {
        private readonly DateTimePicker _notBefore = new DateTimePicker { ShowCheckBox = true, Dock = DockStyle.Top };
        private readonly DateTimePicker _notAfter = new DateTimePicker { ShowCheckBox = true, Dock = DockStyle.Top };
        private readonly CheckedListBox _restrictions = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public PackageRestrictions(DateTime? notBefore, DateTime? notAfter, IRestrictionsProvider provider)
        {
            Text = "Package restrictions";
            Width = 340;
            Height = 280;
            Set(_notBefore, notBefore);
            Set(_notAfter, notAfter);
            // provider must not be null. Its items are later read back as strings.
            _restrictions.Items.AddRange(provider.GetRestrictions());
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            // Docking lays out from the last control to the first. On screen, from the top, this
            // gives: Not before, its picker, Not after, its picker, then the list filling the rest
            // above the buttons.
            Controls.AddRange(new Control[] { _restrictions, _notAfter, new Label { Text = "Not after", Dock = DockStyle.Top }, _notBefore, new Label { Text = "Not before", Dock = DockStyle.Top }, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public DateTime? NotBefore
        {
            // The picker shows local time and this returns UTC. An unchecked picker gives null.
            get { return _notBefore.Checked ? _notBefore.Value.ToUniversalTime() : (DateTime?)null; }
        }

        public DateTime? NotAfter
        {
            get { return _notAfter.Checked ? _notAfter.Value.ToUniversalTime() : (DateTime?)null; }
        }

        public AdditionalRestrictions AdditionalRestriction
        {
            // Each checked item is cast to string, so the provider's items must be strings or
            // reading this throws.
            get { return new AdditionalRestrictions { Restrictions = _restrictions.CheckedItems.Cast<string>().ToArray() }; }
        }

        private static void Set(DateTimePicker picker, DateTime? utc)
        {
            // A null value leaves the picker unchecked with its default date. A value of
            // unspecified kind is treated as UTC by ToLocalTime.
            picker.Checked = utc.HasValue;
            if (utc.HasValue)
                picker.Value = utc.Value.ToLocalTime();
        }
    }
}
