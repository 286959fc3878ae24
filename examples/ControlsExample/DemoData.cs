// Example data for the controls of LannoNex.Controls: a list provider for the grid, its columns and cell formats, the nodes of the
// lazy tree and a history provider for the combo box. All in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LannoNex.Controls;

namespace ControlsExample
{
    /// <summary>
    /// Clone is a shallow MemberwiseClone, which still gives an independent copy because every
    /// field is a string, number or enum; ToString gives DisplayName, the text a list box shows and
    /// the text the auto run selects by.
    /// </summary>
    public class DemoColumn : IListColumn
    {
        public DemoColumn(string name, string displayName, int displayIndex, bool visible, ListColumnType type)
        {
            Name = name; DisplayName = displayName; DisplayIndex = displayIndex; Visible = visible; ColumnType = type;
        }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public bool Visible { get; set; }
        public int DisplayIndex { get; set; }
        public int? Width { get; set; }
        public ListColumnType ColumnType { get; private set; }
        public int ImageIndex { get { return 0; } }
        public object Clone() { return MemberwiseClone(); }
        public override string ToString() { return DisplayName; }
    }

    /// <summary>Mailboxes with a kind (image index), name, size in KB and type; Init waits a little per row when run in
    /// the background, and stops on a cancel.</summary>
    public class DemoListProvider : IListProvider
    {
        private readonly int count;
        private readonly int delayMs;
        private List<object[]> rows = new List<object[]>();
        /// <summary>
        /// The current columns start as their own set, separate from the fresh set that
        /// GetDefaultColumns builds on every call.
        /// </summary>
        private ListProviderColumns current = Columns();
        private AsyncOperationInfo op;
        private static readonly string[] names = { "Alice", "Bob", "Carol", "Dave", "Erin", "Frank", "Grace", "Heidi" };
        /// <summary>
        /// This order matches the order of values in each row, so GetValue and Sort turn a column
        /// name into an index with Array.IndexOf; an unknown name gives -1 and an
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] fields = { "Kind", "Name", "Size", "Type" };

        public DemoListProvider(int count, int delayMs) { this.count = count; this.delayMs = delayMs; }

        public static ListProviderColumns Columns()
        {
            ListProviderColumns c = new ListProviderColumns();
            c.Add(new DemoColumn("Kind", "Kind", 0, true, ListColumnType.Image));
            c.Add(new DemoColumn("Name", "Name", 1, true, ListColumnType.Text));
            c.Add(new DemoColumn("Size", "Size", 2, true, ListColumnType.Text));
            c.Add(new DemoColumn("Type", "Type", 3, false, ListColumnType.Text));
            return c;
        }

        public List<string> Calls = new List<string>();
        public string SortedColumnName { get; private set; }
        public SortOrder SortedOrder { get; private set; }
        /// <summary>
        /// When no operation is set, Init neither sleeps nor checks for a cancel.
        /// </summary>
        public AsyncOperationInfo AsyncOperationInfo { set { op = value; } }

        public void Init()
        {
            rows = new List<object[]>();
            // Cancel is checked before each row, so a cancelled load keeps the rows it has already
            // made.
            for (int i = 0; i < count && (op == null || !op.Canceled); i++)
            {
                // Row i gets kind 1 and Shared when i is a multiple of 3, a cycled name numbered
                // from 1, and a long size of (i*7919)%5000+10; for example, i=1 gives 2929.
                rows.Add(new object[] { i % 3 == 0 ? 1 : 0, names[i % names.Length] + " " + (i + 1), (long)((i * 7919) % 5000 + 10),
                    i % 3 == 0 ? "Shared" : "User" });
                // Only a background load with a positive delay sleeps, delayMs per row.
                if (op != null && delayMs > 0) Thread.Sleep(delayMs);
            }
        }

        public void Clear() { rows.Clear(); }
        public int GetCount() { return rows.Count; }
        public object GetValue(int row, string columnName) { return rows[row][Array.IndexOf(fields, columnName)]; }
        public ListProviderColumns GetCurrentColumns() { return current; }
        public ListProviderColumns GetDefaultColumns() { return Columns(); }
        public void SetCurrentColumns(ListProviderColumns columns) { current = columns; }

        public void Sort(string columnName, SortOrder order)
        {
            Calls.Add("Sort " + columnName + " " + order);
            int f = Array.IndexOf(fields, columnName);
            // Descending flips the sign of the comparison, and any other order, None included,
            // sorts ascending; List.Sort is not stable, so equal values may swap places.
            rows.Sort((a, b) => (order == SortOrder.Descending ? -1 : 1) * ((IComparable)a[f]).CompareTo(b[f]));
            SortedColumnName = columnName;
            SortedOrder = order;
        }
    }

    public class SizeFormatProvider : ICellFormatProvider
    {
        /// <summary>
        /// Only a boxed long, as the Size values are, gets the suffix, so 2929L becomes "2929 KB";
        /// ints, strings and null pass through unchanged.
        /// </summary>
        public object GetFormattedValue(object value) { return value is long ? value + " KB" : value; }
    }

    /// <summary>A folder whose children are made when it is first expanded; nodes two levels down have none.</summary>
    public class DemoNode : LannoNexTreeNode
    {
        private readonly int depth;
        public int Loads;
        public DemoNode(string text, int depth) : base(text) { this.depth = depth; }
        public override void Refresh() { }
        /// <summary>
        /// Nodes at depth 0 and 1 report three children, and nodes at depth 2 report none.
        /// </summary>
        public override int GetChildCount() { return depth < 2 ? 3 : 0; }
        public override void LoadChildren()
        {
            Loads++;
            // Each call adds three children one level deeper, named after the parent with .1 to .3
            // appended, and Loads counts the calls.
            for (int i = 1; i <= 3; i++) AddNode(new DemoNode(Text + "." + i, depth + 1));
        }
        public override bool AllowDrag() { return true; }
        /// <summary>
        /// Refuses only a drop of a node onto itself.
        /// </summary>
        public override bool AllowDrop(object source) { return source != this; }
    }

    public class DemoHistoryProvider : IHistoryComboBoxProvider
    {
        private readonly StringCollection strings = new StringCollection();
        public int Saves;
        public StringCollection Strings { get { return strings; } }
        /// <summary>
        /// Only counts the calls and stores nothing.
        /// </summary>
        public void Save() { Saves++; }
    }

    /// <summary>The grid with its mouse gestures callable, for the auto run (a desktop user makes them with the mouse).</summary>
    public class DemoGrid : LannoNexDataGridView
    {
        public void HeaderClick(int column)
        {
            // Row index -1 marks the header row; the left click lands at (5,5).
            OnColumnHeaderMouseClick(new DataGridViewCellMouseEventArgs(column, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        }

        public void HeaderRightClick() { OnMouseClick(new MouseEventArgs(MouseButtons.Right, 1, 20, 5, 0)); }
    }

    /// <summary>The tree with its mouse gestures callable, for the auto run.</summary>
    public class DemoTree : LannoNexTreeView
    {
        public void RightClick(TreeNode node)
        {
            // The click lands 5 px inside the node's top left corner.
            OnMouseClick(new MouseEventArgs(MouseButtons.Right, 1, node.Bounds.X + 5, node.Bounds.Y + 5, 0));
        }

        public void Drop(LannoNexTreeNode source, TreeNode target)
        {
            DataObject data = new DataObject();
            // The node travels under the format name System.Object, with no conversion to other
            // formats.
            data.SetData("System.Object", false, source);
            // DragEventArgs takes screen coordinates, which is why the point goes through
            // PointToScreen.
            Point p = PointToScreen(new Point(target.Bounds.X + 5, target.Bounds.Y + 5));
            DragEventArgs e = new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.None);
            // Enter, over and drop are raised in the order a real drag gives, and they share one
            // args object, so an Effect set earlier is seen by the drop.
            OnDragEnter(e);
            OnDragOver(e);
            OnDragDrop(e);
        }
    }
}
