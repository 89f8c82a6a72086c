using System;
using System.Collections;
using System.Windows.Forms;

namespace Fingerprint_Maintenance_Tool
{
    /// <summary>
    /// Orders the rows of a ListView by the text of the column SortColumn, in the direction
    /// Order. A row without that column counts as empty text; SortOrder.None keeps the order.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        public int SortColumn { get; set; }

        public SortOrder Order { get; set; }

        public ListViewColumnSorter()
        {
            SortColumn = 0;
            Order = SortOrder.None;
        }

        public int Compare(object x, object y)
        {
            if (Order == SortOrder.None)
                return 0;

            int result = string.Compare(ColumnText((ListViewItem)x), ColumnText((ListViewItem)y), StringComparison.CurrentCultureIgnoreCase);
            return Order == SortOrder.Ascending ? result : -result;
        }

        private string ColumnText(ListViewItem item)
        {
            return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : "";
        }
    }
}
