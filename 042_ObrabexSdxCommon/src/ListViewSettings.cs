/*
 * Set snapshots a ListView's column widths in column order and replaces any earlier snapshot.
 * ColumnWidths exposes that same list and can swap it wholesale.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obrabex.Sdx.Common
{
    public class ListViewSettings
    {
        private List<int> _colWidths = new List<int>();

        public void Set(ListView lv)
        {
            _colWidths.Clear();
            foreach (ColumnHeader header in lv.Columns)
            {
                _colWidths.Add(header.Width);
            }
        }

        public List<int> ColumnWidths
        {
            get { return _colWidths; }
            set { _colWidths = value; }
        }

    }
}
