// The example's --auto run: plays each job on the UI thread, one step per timer tick (a step is repeated until it
// returns true), the way a user would with the mouse, and prints what the controls report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LannoNex.Controls;

namespace ControlsExample
{
    public class AutoRun
    {
        /// <summary>
        /// Tick sets this once any step throws or runs for more than 30 s; nothing in this class
        /// clears it.
        /// </summary>
        public static bool Failed;
        private readonly MainForm f;
        /// <summary>
        /// The head of the queue is the step being tried, and it leaves only when its delegate
        /// returns true, so a false result means the step is retried on a later tick.
        /// </summary>
        private readonly Queue<KeyValuePair<string, Func<bool>>> steps = new Queue<KeyValuePair<string, Func<bool>>>();
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so steps can touch controls
        /// directly; at most one step runs per 100 ms tick.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 100 };
        /// <summary>
        /// waitUntil starts at DateTime.MinValue, so the first tick is not held; stepStart is when
        /// the last step finished, or when the object was built, before the first step.
        /// </summary>
        private DateTime waitUntil, stepStart = DateTime.Now;

        public AutoRun(MainForm form)
        {
            f = form;
            timer.Tick += Tick;
        }

        public void Start()
        {
            string report = Path.Combine(f.SaveFolder, "mailbox-report.txt");
            // The old report is removed first, so the later "saved" step, which waits for the file
            // to exist, passes only on a newly written file.
            File.Delete(report);
            Step("load rows", () => f.Visible && Do(() => f.LoadRows(false)));
            Step("sort", () => Do(() => { f.Grid.HeaderClick(1); SortLog(); f.Grid.HeaderClick(1); SortLog(); }));
            Step("expand", () => Do(() => { TreeNode mail = f.Tree.Nodes[0]; mail.Expand(); mail.Collapse(); mail.Expand(); }));
            Step("history", () => Do(() => { foreach (string s in new[] { "alpha", "beta", "gamma", "alpha", "delta" }) f.Remember(s); }));
            Step("background load", () => Do(() => f.LoadRows(true)));
            Step("background done", () => f.LogBox.Text.Contains("background load done"));
            Step("header menu", () => Do(() => { f.Grid.HeaderRightClick(); Shot("grid-header-menu"); }));
            Step("arrange", () => Do(() =>
            {
                // Reads a private field by reflection; if that field is renamed, GetField returns
                // null and the step fails with a NullReferenceException.
                ToolStripItem item = (ToolStripItem)typeof(LannoNexDataGridView).GetField("arrangeColumnsToolStripMenuItem",
                    BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.Grid);
                ((ToolStripDropDown)item.Owner).Close();
                // The click is posted because it opens the arrange dialog modally, and
                // PerformClick returns only when the dialog closes; LogColumns therefore logs the
                // columns as the "arrange edit" step left them.
                f.BeginInvoke((Action)(() => { item.PerformClick(); LogColumns(); }));
            }));
            Step("arrange shown", () => Open<ArrangeColumnsDialog>() != null && Do(() => Shot("arrange-columns")));
            Step("arrange edit", () => Do(() =>
            {
                Form d = Open<ArrangeColumnsDialog>();
                // Moves Type into the shown columns, moves Size out and Name up one place, then
                // confirms with OK.
                Select(d, "listBoxAvailable", "Type"); Click(d, "buttonInclude");
                Select(d, "listBoxCurrent", "Size"); Click(d, "buttonExclude");
                Select(d, "listBoxCurrent", "Name"); Click(d, "upButton");
                Click(d, "okButton");
            }));
            Step("tree menu", () => Do(() =>
            {
                TreeNode archive = f.Tree.Nodes[1];
                f.Tree.RightClick(archive);
                // The menu is shown by hand, 20 px in from the node's left and just below it, so
                // the screenshot catches it open.
                archive.ContextMenuStrip.Show(f.Tree, archive.Bounds.X + 20, archive.Bounds.Bottom);
                Shot("tree-menu");
            }));
            Step("tree item", () => Do(() => { f.Tree.Nodes[1].ContextMenuStrip.Items[1].PerformClick(); }));
            Step("drop", () => Do(() => f.Tree.Drop((LannoNexTreeNode)f.Tree.Nodes[0].Nodes[1], f.Tree.Nodes[1])));
            Step("progress", () => Later(() => f.RunProgress(false)));
            Step("progress shown", () => Open<ProgressDialog>() != null && Status(Open<ProgressDialog>()).Contains("of 50")
                && Do(() => Shot("progress-dialog")));
            Step("progress done", () => f.LogBox.Text.Contains("operation cancelled False"));
            Step("progress to cancel", () => Later(() => f.RunProgress(true)));
            // The cancel click is posted because it opens CancelDialog modally, and running it
            // here would block this tick until the dialog closed.
            Step("cancel", () => Open<ProgressDialog>() != null && Status(Open<ProgressDialog>()).Contains("of 50")
                && Later(() => Click(Open<ProgressDialog>(), "btnCancel")));
            Step("cancel asked", () => Open<CancelDialog>() != null && Do(() => Shot("cancel-dialog")));
            Step("cancel yes", () => Do(() => Click(Open<CancelDialog>(), "yesButton")));
            Step("cancelled", () => f.LogBox.Text.Contains("operation cancelled True"));
            Step("report", () => Later(f.RunReport));
            Step("report done", () => Open<ProgressReportDialog>() != null && Find<Button>(Open<ProgressReportDialog>(), "closeButton").Text == "Close"
                && Do(() => Shot("progress-report-dialog")));
            Step("save", () => Later(() => Click(Open<ProgressReportDialog>(), "saveButton")));
            Step("save dialog", () => SaveDialog() != null && Do(() => Shot("save-file-dialog")));
            // Ampersands are stripped because a button text may carry a mnemonic; if no Save
            // button exists, First throws and the run fails.
            Step("save click", () => Do(() => AllControls(SaveDialog()).OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick()));
            Step("saved", () => File.Exists(report) && Do(() =>
            {
                // An empty report file makes the [0] index throw, and Tick reports that as a
                // failure.
                f.Log("report: file holds " + File.ReadAllLines(report).Length + " lines, first: " + File.ReadAllLines(report)[0]);
                Click(Open<ProgressReportDialog>(), "closeButton");
            }));
            Step("windows only", () => Do(WindowsOnly));
            Step("main", () => Do(() => Shot("main-window")));
            Step("end", () => Do(f.Close));
            timer.Start();
        }

        private void Step(string name, Func<bool> step) { steps.Enqueue(new KeyValuePair<string, Func<bool>>(name, step)); }

        /// <summary>
        /// Each tick does nothing while a pause set by Shot or by a failure runs, or while the
        /// queue is empty; otherwise it tries the head step once.
        /// </summary>
        private void Tick(object sender, EventArgs e)
        {
            if (DateTime.Now < waitUntil || steps.Count == 0) return;
            KeyValuePair<string, Func<bool>> s = steps.Peek();
            try
            {
                // Success dequeues the step and restarts the clock; a step that is still false 30
                // s after the previous one finished throws a TimeoutException, which is handled
                // like any other error.
                if (s.Value()) { steps.Dequeue(); stepStart = DateTime.Now; }
                else if ((DateTime.Now - stepStart).TotalSeconds > 30) throw new TimeoutException("step timed out");
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED at step '" + s.Key + "': " + ex);
                Failed = true;
                // On failure the remaining steps are dropped, and a single close step is queued to
                // run after a 2 s pause.
                steps.Clear();
                Step("close", () => Do(() =>
                {
                    // Any other open form, such as a modal dialog the failed step left up, is
                    // disposed before the main form closes; ToList copies the list first, because
                    // disposing a form removes it from OpenForms.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(x => x != f).ToList()) open.Dispose();
                    f.Close();
                }));
                waitUntil = DateTime.Now.AddSeconds(2);
            }
        }

        private static bool Do(Action a) { a(); return true; }

        /// <summary>Runs a that opens a modal window after this tick, so later ticks can act in it.</summary>
        private bool Later(Action a) { f.BeginInvoke(a); return true; }

        private void Shot(string name)
        {
            // The SHOT line is flushed at once, and the 2 s hold keeps later steps from changing
            // the window in the meantime.
            Console.WriteLine("SHOT " + name);
            Console.Out.Flush();
            waitUntil = DateTime.Now.AddSeconds(2);
        }

        /// <summary>
        /// Returns null until a visible form of type T exists, which lets a step use it as a wait
        /// condition.
        /// </summary>
        private static T Open<T>() where T : Form { return Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible); }

        private static Form SaveDialog()
        {
            // Picks the first visible form whose type comes from the Windows Forms assembly
            // itself, that is, a form the library made rather than one of this program's.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.GetType().Assembly == typeof(Form).Assembly);
        }

        private static IEnumerable<Control> AllControls(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(AllControls(x))); }

        /// <summary>
        /// Searches all descendants; with no match the [0] index throws, and a control of another
        /// type fails the cast.
        /// </summary>
        private static T Find<T>(Control root, string name) where T : Control { return (T)root.Controls.Find(name, true)[0]; }

        private static void Click(Control root, string name) { Find<Button>(root, name).PerformClick(); }

        private static void Select(Control root, string list, string item)
        {
            ListBox box = Find<ListBox>(root, list);
            box.ClearSelected();
            // An item that is not in the list gives index -1, which leaves nothing selected.
            box.SelectedIndex = box.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(item);
        }

        private static string Status(Form d) { return Find<TextBox>(Find<Control>(d, "pc0"), "lblStatus").Text; }

        private void SortLog()
        {
            f.Log("grid: sorted by " + f.Grid.ListProvider.SortedColumnName + " " + f.Grid.ListProvider.SortedOrder + ", first row "
                + f.Grid[1, 0].Value + ", last row " + f.Grid[1, f.Grid.RowCount - 1].Value);
        }

        private void LogColumns()
        {
            f.Log("grid: columns shown " + string.Join(", ", f.Grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible)
                .OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText)));
        }

        /// <summary>The two Windows-only paths, followed to where Mono stops them.</summary>
        private void WindowsOnly()
        {
            // Each of the two paths runs in its own try, and any exception is logged instead of
            // failing the step.
            AsyncOperationInfo op = new AsyncOperationInfo("Modeless", false, System.ComponentModel.AsyncOperationManager.CreateOperation(null), null);
            ProgressDialog modeless = new ProgressDialog { Modal = false, ShowTipOfTheDay = false };
            try { modeless.ShowDialog(f, op); f.Log("modeless progress dialog: shown"); modeless.CompleteAndClose(); }
            catch (Exception ex) { f.Log("modeless progress dialog: " + ex.GetType().Name + ": " + ex.Message); }
            modeless.Dispose();
            op.Dispose();
            try { f.Log("folder browser: " + new LannoNexFolderBrowserDialog { SelectedPath = f.SaveFolder }.ShowDialog(f)); }
            catch (Exception ex) { f.Log("folder browser: " + ex.GetType().Name + ": " + ex.Message); }
        }
    }
}
