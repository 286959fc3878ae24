/*
 * Drives the LannoNex WinForms controls through real forms and message loops and checks what they
 * show and raise. The progress dialogs follow one path: Operation builds an AsyncOperationInfo on
 * the test thread, Worker runs the test's body on a background thread, and the dialog's modal
 * ShowDialog returns once the work ends and a close is clicked where needed. Grid, tree, history
 * combo box, banner and title bar tests host a control, act on it directly and inspect its state.
 * Nested test doubles (Node, Provider, Column, Format) return fixed data, so every expected cell,
 * row order and node text can be worked out ahead.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ControlsExample;
using LannoNex.Controls;
using Xunit;

namespace LannoNex.Tests.Controls
{
    public class ControlsTests
    {
        // ---- progress dialog ----

        [Fact]
        public void ProgressDialog_ShowsBarsFromWorker_AndClosesWhenTheOperationCompletes()
        {
            // Operation runs on the test thread before the worker starts, so the operation is
            // created on the same thread that later shows the dialog.
            AsyncOperationInfo op = Operation();
            ProgressDialog dialog = new ProgressDialog { ShowTipOfTheDay = false };
            Exception[] error = Worker(op, p =>
            {
                // The first stage is added with false and Percentage, the second with true and
                // Marquee; the asserts find a TextBox under pc0 and a MarqueeControl as pc1, so
                // bars get the names pc0, pc1 and so on in the order they were added.
                int id = p.AddProgress("start", 1, 0, false, ProgressStageType.Percentage);
                p.AddProgress("scan", 1, 0, true, ProgressStageType.Marquee);
                // Five Async reports set 20, 40, 60, 80 and 100 percent. The assert expects the
                // last status, "file 5", on the bar after the dialog has closed, so no queued
                // report may be dropped when the run ends.
                for (int i = 1; i <= 5; i++) p.ReportProgress(id, "file " + i, i * 20, null, ReportProgressMethod.Async);
            });
            // ShowDialog is modal and returns only after the dialog has closed, so every assertion
            // below sees its final state.
            using (Ui.Deadline()) dialog.ShowDialog(null, op);

            Assert.Null(error[0]);
            // WaitOne(0) does not wait; it only checks that ClosedEvent was already set when
            // ShowDialog returned.
            Assert.True(dialog.ClosedEvent.WaitOne(0));
            Assert.Equal("file 5", Ui.Find<TextBox>(Ui.Find<Control>(dialog, "pc0"), "lblStatus").Text);
            Assert.IsType<MarqueeControl>(Ui.Find<Control>(dialog, "pc1"));
            dialog.Dispose();
        }

        [Fact]
        public void ProgressDialog_Cancel_AsksToConfirm_AndCancelsTheOperation()
        {
            AsyncOperationInfo op = Operation();
            ProgressDialog dialog = new ProgressDialog { ShowTipOfTheDay = false };
            Exception[] error = Worker(op, p =>
            {
                p.AddProgress("working", 1, 0, true, ProgressStageType.Percentage);
                // The loop runs at most 1000 passes of 10 ms and stops as soon as Canceled turns
                // true. CheckHold is the same call Worker makes before the body, so the worker
                // keeps reaching it while it runs.
                for (int i = 0; i < 1000 && !p.Canceled; i++) { p.CheckHold(); Thread.Sleep(10); }
            });
            // Set from inside a condition below: the assignment (asked = true) evaluates to true,
            // so the && chain goes on to click yesButton.
            bool asked = false;
            // The first step clicks btnCancel once the progress dialog is open. The second step
            // waits for a CancelDialog, records that the user was asked and clicks yesButton. So a
            // cancel takes effect only after it is confirmed, and then op.Canceled is set and the
            // worker's loop ends.
            using (Ui.Deadline(
                () => Ui.Open<ProgressDialog>() != null && Ui.Later(dialog, () => Ui.Find<Button>(dialog, "btnCancel").PerformClick()),
                () => Ui.Open<CancelDialog>() != null && (asked = true) && Ui.Later(dialog, () => Ui.Find<Button>(Ui.Open<CancelDialog>(), "yesButton").PerformClick())))
            {
                dialog.ShowDialog(null, op);
            }

            Assert.Null(error[0]);
            Assert.True(asked);
            Assert.True(op.Canceled);
            Assert.True(dialog.ClosedEvent.WaitOne(0));
            dialog.Dispose();
        }

        [Fact]
        public void ProgressDialog_UpdatesABarTheOperationHadBeforeItWasShown()
        {
            AsyncOperationInfo op = Operation();
            // The bar is added before the dialog exists, so the dialog has to show stages already
            // in the operation, not only stages added while it is open. The worker's Sync report
            // then targets this id.
            int id = op.AddProgress("ready", 1, 0, true, ProgressStageType.Percentage);
            ProgressDialog dialog = new ProgressDialog { ShowTipOfTheDay = false };
            Exception[] error = Worker(op, p => p.ReportProgress(id, "done", 100, null, ReportProgressMethod.Sync));
            using (Ui.Deadline()) dialog.ShowDialog(null, op);

            Assert.Null(error[0]);
            Assert.Equal("done", Ui.Find<TextBox>(Ui.Find<Control>(dialog, "pc0"), "lblStatus").Text);
            dialog.Dispose();
        }

        [Fact]
        public void Operation_ProgressAddedFromSeveralWorkersAtOnce_KeepsEveryItem()
        {
            AsyncOperationInfo op = Operation();
            Exception[] error = new Exception[4];
            // Each Select lambda gets its own n, so every thread writes only its own error slot.
            // With no dialog involved, four threads each adding 20000 stages must leave exactly
            // 80000 items in ProgressInfo, with none lost to the concurrent calls.
            Thread[] workers = Enumerable.Range(0, 4).Select(n => new Thread(() =>
            {
                try { for (int i = 0; i < 20000; i++) op.AddProgress("step", 1, 0, false, ProgressStageType.Percentage); }
                catch (Exception e) { error[n] = e; }
            }) { IsBackground = true }).ToArray();
            foreach (Thread t in workers) t.Start();

            // Each thread gets up to 20 s to finish, so a deadlock inside AddProgress fails the
            // test instead of hanging it.
            Assert.All(workers, t => Assert.True(t.Join(20000)));
            Assert.All(error, Assert.Null);
            Assert.Equal(80000, op.ProgressInfo.Count);
        }

        [Fact]
        public void ProgressReportDialog_AppendsDetailLines_AndSaveWritesTheReportToTheChosenFile()
        {
            // A Guid-named folder keeps the report apart from other runs and lets it be deleted as
            // a whole at the end.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "report.txt");
            AsyncOperationInfo op = Operation();
            // The dialog gets the folder, the file name "report.txt" and the "Save" label. The
            // asserts expect the save to write dir\report.txt and raise SaveReportPathChanged with
            // the folder only.
            ProgressReportDialog dialog = new ProgressReportDialog(dir, "report.txt", "Save");
            string savedIn = null;
            dialog.SaveReportPathChanged += (s, e) => savedIn = e.SaveReportPath;
            Exception[] error = Worker(op, p =>
            {
                int id = p.AddProgress("check", 1, 0, true, ProgressStageType.Percentage);
                // Three details are reported at 33, 66 and 99 percent with a null status, each
                // text ending in CRLF. The assert expects their exact concatenation, read back as
                // UTF-16 (Encoding.Unicode), so the report is written in that encoding with
                // nothing added.
                for (int i = 1; i <= 3; i++)
                    p.ReportProgress(id, null, i * 33, new ProgressInfoDetail("line " + i + "\r\n", ProgressType.Informational), ReportProgressMethod.Async);
            });
            // Three steps in order: once closeButton reads "Close" (the run is over), click
            // saveButton. When the file dialog appears, click its button labelled "Save". Once the
            // file exists, click closeButton to end ShowDialog.
            using (Ui.Deadline(
                () => Ui.Find<Button>(dialog, "closeButton").Text == "Close" && Ui.Later(dialog, () => Ui.Find<Button>(dialog, "saveButton").PerformClick()),
                () => Ui.FileDialog() != null && Ui.Later(dialog, () => Ui.All(Ui.FileDialog()).OfType<Button>().First(b => b.Text == "Save").PerformClick()),
                () => File.Exists(file) && Ui.Later(dialog, () => Ui.Find<Button>(dialog, "closeButton").PerformClick())))
            {
                dialog.ShowDialog(null, op);
            }

            Assert.Null(error[0]);
            Assert.Equal("line 1\r\nline 2\r\nline 3\r\n", File.ReadAllText(file, Encoding.Unicode));
            Assert.Equal(dir, savedIn);
            dialog.Dispose();
            // Recursive delete also removes the saved report.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ProgressReportDialog_ShownAgainForAnotherRun_CancelAsksAndCancelsThatRun()
        {
            // A null folder is passed here; this run never saves, so only the Cancel path matters.
            ProgressReportDialog dialog = new ProgressReportDialog(null, "report.txt", "Save");
            AsyncOperationInfo first = Operation();
            // The first run adds one stage and ends at once; its error slot is not checked.
            Worker(first, p => p.AddProgress("first", 1, 0, true, ProgressStageType.Percentage));
            using (Ui.Deadline(() => Ui.Find<Button>(dialog, "closeButton").Text == "Close" && Ui.Later(dialog, () => Ui.Find<Button>(dialog, "closeButton").PerformClick())))
            {
                dialog.ShowDialog(null, first);
            }

            // The same dialog instance is shown again for a fresh operation, so any state left
            // from the first run must not block a cancel of the second.
            AsyncOperationInfo second = Operation();
            Exception[] error = Worker(second, p =>
            {
                p.AddProgress("second", 1, 0, true, ProgressStageType.Percentage);
                for (int i = 0; i < 1000 && !p.Canceled; i++) { p.CheckHold(); Thread.Sleep(10); }
            });
            // While the run is busy, the first click on closeButton leads to a CancelDialog. After
            // yesButton confirms, the worker stops, the button reads "Close" again and a third
            // click closes the dialog.
            using (Ui.Deadline(
                () => Ui.Open<ProgressReportDialog>() != null && Ui.Later(dialog, () => Ui.Find<Button>(dialog, "closeButton").PerformClick()),
                () => Ui.Open<CancelDialog>() != null && Ui.Later(dialog, () => Ui.Find<Button>(Ui.Open<CancelDialog>(), "yesButton").PerformClick()),
                () => Ui.Find<Button>(dialog, "closeButton").Text == "Close" && Ui.Later(dialog, () => Ui.Find<Button>(dialog, "closeButton").PerformClick())))
            {
                dialog.ShowDialog(null, second);
            }

            Assert.Null(error[0]);
            Assert.True(second.Canceled);
            dialog.Dispose();
        }

        // ---- provider-backed grid ----

        [Fact]
        public void Grid_LoadsRowsFromTheProvider_SynchronouslyAndInTheBackground()
        {
            DemoGrid grid = new DemoGrid();
            using (Ui.Host(grid))
            {
                // LoadItems is synchronous: when it returns, Init has run and the rows exist.
                // DataGridView's indexer is [column, row], so grid[1, 0] is the Length of "pear",
                // which is 4, shown by Format as "<4>".
                grid.LoadItems(new Provider("pear", "apple", "fig"), new Format());
                Assert.Equal(3, grid.RowCount);
                Assert.Equal("<pear>", grid[0, 0].Value);
                Assert.Equal("<4>", grid[1, 0].Value);

                Provider background = new Provider("a", "b", "c", "d");
                DataGridViewLoadItemsCompletedEventArgs done = null;
                grid.LoadItemsCompleted += (s, e) => done = e;
                // LoadItemsAsync returns before the rows are there. The test pumps messages until
                // LoadItemsCompleted hands over its arguments, then checks the count and the row
                // count.
                grid.LoadItemsAsync(background, new Format());
                Ui.PumpUntil(() => done != null);

                Assert.Equal(4, done.NumberOfItems);
                Assert.Equal(4, grid.RowCount);
                // InitThread shows that Provider.Init ran on a thread other than the test thread,
                // so the load really ran in the background.
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, background.InitThread);
            }
        }

        [Fact]
        public void Grid_BackgroundLoadWithoutAProvider_LeavesTheNextClearFree()
        {
            DemoGrid grid = new DemoGrid();
            // A background load with no provider and no format is started, and it is not waited
            // on.
            grid.LoadItemsAsync(null, null);
            // ClearGrid runs on its own thread. The 5 s Join below turns a clear that blocks after
            // that load into a failure instead of a hang.
            Thread clear = new Thread(grid.ClearGrid) { IsBackground = true };
            clear.Start();

            Assert.True(clear.Join(5000));
            grid.Dispose();
        }

        [Fact]
        public void Grid_RightClickOnTheRowHeaderOfAnUnselectedRow_SelectsThatRow()
        {
            GestureGrid grid = new GestureGrid();
            using (Ui.Host(grid))
            {
                grid.LoadItems(new Provider("pear", "apple", "fig"), new Format());
                // Row 1 is "apple". A point 5 px right and below the top-left corner of its
                // displayed rectangle lies at its left edge, in the row header.
                Rectangle row = grid.GetRowDisplayRectangle(1, true);
                grid.RightClick(row.X + 5, row.Y + 5);

                // Only row 1 must be selected afterwards, so the right click replaces any earlier
                // selection instead of adding to it.
                Assert.Equal(new[] { 1 }, grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index));
            }
        }

        [Fact]
        public void Grid_HeaderClick_SortsThroughTheProvider()
        {
            DemoGrid grid = new DemoGrid();
            Provider provider = new Provider("pear", "apple", "fig");
            using (Ui.Host(grid))
            {
                grid.LoadItems(provider, new Format());
                // Provider.Sort sorts the words themselves whatever the column. The first click
                // sorts Name ascending, which puts "apple" first. The second click flips to
                // descending, which puts "pear" first, and the header glyph shows the same order.
                grid.HeaderClick(0);
                Assert.Equal("Name Ascending", provider.SortedColumnName + " " + provider.SortedOrder);
                Assert.Equal("<apple>", grid[0, 0].Value);

                grid.HeaderClick(0);
                Assert.Equal(SortOrder.Descending, provider.SortedOrder);
                Assert.Equal("<pear>", grid[0, 0].Value);
                Assert.Equal(SortOrder.Descending, grid.Columns[0].HeaderCell.SortGlyphDirection);
            }
        }

        [Fact]
        public void Grid_ArrangeColumns_ChangesWhichColumnsShowAndTheirOrder()
        {
            DemoGrid grid = new DemoGrid();
            Provider provider = new Provider("pear");
            using (Ui.Host(grid))
            {
                grid.LoadItems(provider, new Format());
                // The menu item is a private field read by reflection, so renaming
                // arrangeColumnsToolStripMenuItem in LannoNexDataGridView breaks this test.
                ToolStripItem item = (ToolStripItem)typeof(LannoNexDataGridView)
                    .GetField("arrangeColumnsToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
                // Traced from Name, Length shown and Upper hidden: include Upper gives Name,
                // Length, Upper. Exclude Length gives Name, Upper. Moving Upper up gives Upper,
                // Name, and OK applies it.
                using (Ui.Deadline(() => Ui.Open<ArrangeColumnsDialog>() != null && Ui.Later(grid, () =>
                {
                    Form d = Ui.Open<ArrangeColumnsDialog>();
                    Ui.Select(d, "listBoxAvailable", "Upper"); Ui.Find<Button>(d, "buttonInclude").PerformClick();
                    Ui.Select(d, "listBoxCurrent", "Length"); Ui.Find<Button>(d, "buttonExclude").PerformClick();
                    Ui.Select(d, "listBoxCurrent", "Upper"); Ui.Find<Button>(d, "upButton").PerformClick();
                    Ui.Find<Button>(d, "okButton").PerformClick();
                })))
                {
                    item.PerformClick();
                }

                // The grid's visible columns in display order and the provider's current columns
                // must agree. Column 0 is then Upper, so the first cell is "<PEAR>".
                Assert.Equal(new[] { "Upper", "Name" }, grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.Name));
                Assert.Equal(new[] { "Upper", "Name" }, provider.GetCurrentColumns().Where(c => c.Visible).Select(c => c.Name));
                Assert.Equal("<PEAR>", grid[0, 0].Value);
            }
        }

        // ---- lazy tree ----

        [Fact]
        public void Tree_ExpandingANode_LoadsItsChildrenOnce()
        {
            DemoTree tree = new DemoTree();
            // Depth 0 makes GetChildCount report 2 before anything is loaded, so the root can be
            // expanded. Its children have depth 1 and report none.
            Node root = new Node("root", 0);
            using (Ui.Host(tree))
            {
                tree.AddNode(root, null);
                // Expand, collapse and expand again. Loads must stay 1, so children load on the
                // first expansion only and are kept after a collapse.
                root.Expand();
                root.Collapse();
                root.Expand();

                Assert.Equal(1, root.Loads);
                Assert.Equal(new[] { "root.1", "root.2" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void Tree_RightClick_AsksForTheContextMenu_AndReportsTheItemClicked()
        {
            DemoTree tree = new DemoTree();
            Node node = new Node("a", 1);
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Open");
            TreeNode asked = null;
            TreeViewContextItemClickedEventArgs clicked = null;
            // The handler gives the node its menu when asked. The asserts show that ContextNode is
            // set while the menu is up and cleared once an item is clicked, after
            // ContextItemClicked reports the node and the item.
            tree.ContextMenuNeeded += (s, e) => { asked = e.Node; e.Node.ContextMenuStrip = menu; };
            tree.ContextItemClicked += (s, e) => clicked = e;
            using (Ui.Host(tree))
            {
                tree.AddNode(node, null);
                tree.RightClick(node);
                Assert.Same(node, asked);
                Assert.Same(node, tree.ContextNode);

                menu.Items[0].PerformClick();
                Assert.Same(node, clicked.Node);
                Assert.Same(menu.Items[0], clicked.MenuItem);
                Assert.Null(tree.ContextNode);
            }
        }

        [Fact]
        public void Tree_NodeDroppedOnAnother_IsReportedWithBothNodes()
        {
            DemoTree tree = new DemoTree();
            Node source = new Node("source", 1), target = new Node("target", 1);
            ItemDroppedEventArgs dropped = null;
            tree.ItemDropped += (s, e) => dropped = e;
            using (Ui.Host(tree))
            {
                tree.AddNode(source, null);
                tree.AddNode(target, null);
                // Node.AllowDrop refuses only a drop onto the node itself, so this drop between
                // two different nodes is accepted and reported.
                tree.Drop(source, target);

                Assert.Same(source, dropped.SourceData);
                Assert.Same(target, dropped.TargetNode);
            }
        }

        [Fact]
        public void Tree_NodeDroppedOnAnother_RaisesAfterSelectForTheNodeNowSelected()
        {
            DemoTree tree = new DemoTree();
            Node source = new Node("source", 1), target = new Node("target", 1);
            TreeNode selected = null;
            tree.AfterSelect += (s, e) => selected = e.Node;
            using (Ui.Host(tree))
            {
                tree.AddNode(source, null);
                tree.AddNode(target, null);
                // The source is selected first, so the asserts below show the drop moves the
                // selection to the target and raises AfterSelect for it.
                tree.SelectedNode = source;
                tree.Drop(source, target);

                Assert.Same(target, tree.SelectedNode);
                Assert.Same(target, selected);
            }
        }

        // ---- history combo box, banner and title bar ----

        [Fact]
        public void HistoryComboBox_KeepsRecentStringsThroughItsProvider_NewestFirst_UpToItsMaximum()
        {
            DemoHistoryProvider history = new DemoHistoryProvider();
            HistoryComboBox combo = new HistoryComboBox { HistoryProvider = history, MaxHistoryCount = 3 };
            // Traced with a maximum of 3: a gives [a]; b gives [b, a]; c gives [c, b, a]. Then a
            // moves to the front, giving [a, c, b], and d gives [d, a, c], dropping the oldest
            // entry, b. Saves counts all five calls, including the one for the repeated a.
            foreach (string s in new[] { "a", "b", "c", "a", "d" })
            {
                combo.Text = s;
                combo.UpdateHistoryStrings();
            }

            Assert.Equal(new[] { "d", "a", "c" }, history.Strings.Cast<string>());
            Assert.Equal(new[] { "d", "a", "c" }, combo.Items.Cast<string>());
            Assert.Equal(5, history.Saves);
            combo.Dispose();
        }

        [Fact]
        public void BannerAndTitleBar_ShowTheirImagesAndCaption()
        {
            // The right picture is 30×20, the left 60×40 and the fill 4×40. Their sizes give the
            // expected numbers below.
            Bitmap right = Picture(30, 20, Color.Fuchsia), left = Picture(60, 40, Color.Navy), fill = Picture(4, 40, Color.SteelBlue);
            ApplicationBanner banner = new ApplicationBanner();
            TitleBar title = new TitleBar { Prefix = "1: ", Text = "Copy" };
            using (Ui.Host(banner, title))
            {
                banner.InitializeBanner(right, left, fill);
                // Height is set to 100 but the assert expects 40, the height of the tallest image.
                // MinimumSize is 30 + 60 = 90 wide and 40 high.
                banner.Height = 100;
                title.SetSelection(true);

                Assert.Equal(new Image[] { right, left }, banner.Controls.OfType<PictureBox>().Select(p => p.Image));
                Assert.Same(fill, banner.BackgroundImage);
                // The top-left pixel of the right image must have alpha 0 after InitializeBanner,
                // so its fuchsia fill has been made transparent in the bitmap itself.
                Assert.Equal(0, right.GetPixel(0, 0).A);
                Assert.Equal(40, banner.Height);
                Assert.Equal(new Size(90, 40), banner.MinimumSize);
                // The single label shows Prefix followed by Text. SetSelection(true) turns the
                // back color to SystemColors.Highlight.
                Assert.Equal("1: Copy", title.Controls.OfType<Label>().Single().Text);
                Assert.Equal(SystemColors.Highlight, title.BackColor);
            }
        }

        // ---- helpers ----

        private static AsyncOperationInfo Operation()
        {
            Ui.UseWinFormsContext();
            // CreateOperation takes the SynchronizationContext that is current at this moment, so
            // the call above must stay before it.
            return new AsyncOperationInfo("Test", true, AsyncOperationManager.CreateOperation(null), null);
        }

        /// <summary>Runs body on a worker as a program does: waits for the dialog to open the gate, then completes.
        /// Returns where the worker's exception (also one rethrown from a UI handler) is kept.</summary>
        private static Exception[] Worker(AsyncOperationInfo op, Action<AsyncOperationProgressProvider> body)
        {
            // A one-slot array lets the thread hand its exception back to the test through a
            // shared reference after the method has returned.
            Exception[] error = new Exception[1];
            new Thread(() =>
            {
                AsyncOperationProgressProvider p = new AsyncOperationProgressProvider { AsyncOperationInfo = op };
                // ProgressComplete runs in finally, so a body or CheckHold that throws still marks
                // the operation complete. The tests rely on that for ShowDialog to return.
                try { p.CheckHold(); body(p); }
                catch (Exception e) { error[0] = e; }
                finally { op.ProgressComplete(); }
            }) { IsBackground = true }.Start();
            return error;
        }

        private static Bitmap Picture(int w, int h, Color c)
        {
            // A solid single-colour bitmap, so pixel and size checks have known values.
            Bitmap b = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
            return b;
        }

        /// <summary>
        /// A tree node whose children exist only at depth 0. Loads counts LoadChildren calls, so
        /// the tests can tell whether expanding the node loaded it again.
        /// </summary>
        private class Node : LannoNexTreeNode
        {
            private readonly int depth;
            public int Loads;
            public Node(string text, int depth) : base(text) { this.depth = depth; }
            public override void Refresh() { }
            public override int GetChildCount() { return depth == 0 ? 2 : 0; }
            public override void LoadChildren() { Loads++; AddNode(new Node(Text + ".1", 1)); AddNode(new Node(Text + ".2", 1)); }
            public override bool AllowDrag() { return true; }
            public override bool AllowDrop(object source) { return source != this; }
        }

        private class GestureGrid : DemoGrid
        {
            /// <summary>
            /// OnMouseClick is protected, so this subclass exposes it to raise a right click (one
            /// click, wheel delta 0) without real mouse input.
            /// </summary>
            public void RightClick(int x, int y) { OnMouseClick(new MouseEventArgs(MouseButtons.Right, 1, x, y, 0)); }
        }

        /// <summary>
        /// A plain text column. MemberwiseClone copies it field by field, which is enough because
        /// every field is a string, an int, a bool or a nullable int.
        /// </summary>
        private class Column : IListColumn
        {
            public Column(string name, int index, bool visible) { Name = name; DisplayIndex = index; Visible = visible; }
            public string Name { get; private set; }
            public string DisplayName { get { return Name; } }
            public bool Visible { get; set; }
            public int DisplayIndex { get; set; }
            public int? Width { get; set; }
            public ListColumnType ColumnType { get { return ListColumnType.Text; } }
            public int ImageIndex { get { return 0; } }
            public object Clone() { return MemberwiseClone(); }
            public override string ToString() { return Name; }
        }

        /// <summary>Rows are words; columns Name, Length and (hidden) Upper.</summary>
        private class Provider : IListProvider
        {
            /// <summary>
            /// The words stay in source. rows stays empty until Init copies them, and Clear empties
            /// only rows, so a later Init restores every word.
            /// </summary>
            private readonly string[] source;
            private List<string> rows = new List<string>();
            private ListProviderColumns columns = Columns();
            /// <summary>
            /// The managed id of the thread that last ran Init, so a test can tell whether a load
            /// ran in the background.
            /// </summary>
            public int InitThread;
            public Provider(params string[] words) { source = words; }

            private static ListProviderColumns Columns()
            {
                ListProviderColumns c = new ListProviderColumns();
                c.Add(new Column("Name", 0, true));
                c.Add(new Column("Length", 1, true));
                c.Add(new Column("Upper", 2, false));
                return c;
            }

            public string SortedColumnName { get; private set; }
            public SortOrder SortedOrder { get; private set; }
            /// <summary>
            /// The setter ignores the value; this provider never reports progress.
            /// </summary>
            public AsyncOperationInfo AsyncOperationInfo { set { } }
            public void Init() { rows = source.ToList(); InitThread = Thread.CurrentThread.ManagedThreadId; }
            public void Clear() { rows.Clear(); }
            public int GetCount() { return rows.Count; }

            public object GetValue(int row, string columnName)
            {
                // Name gives the word, Length gives its length as a boxed int, and any other
                // column name gives the word in upper case. For "pear" that is "pear", 4 or
                // "PEAR".
                return columnName == "Name" ? rows[row] : columnName == "Length" ? (object)rows[row].Length : rows[row].ToUpperInvariant();
            }

            public ListProviderColumns GetCurrentColumns() { return columns; }
            public ListProviderColumns GetDefaultColumns() { return Columns(); }
            public void SetCurrentColumns(ListProviderColumns c) { columns = c; }

            public void Sort(string columnName, SortOrder order)
            {
                // The words themselves are ordered, whatever the column name, and the result
                // replaces rows, so the grid reads the new order by index.
                rows = (order == SortOrder.Descending ? rows.OrderByDescending(r => r) : rows.OrderBy(r => r)).ToList();
                SortedColumnName = columnName;
                SortedOrder = order;
            }
        }

        private class Format : ICellFormatProvider
        {
            /// <summary>
            /// String concatenation turns a null value into "&lt;&gt;", so a null cell never throws
            /// here.
            /// </summary>
            public object GetFormattedValue(object value) { return "<" + value + ">"; }
        }
    }
}
