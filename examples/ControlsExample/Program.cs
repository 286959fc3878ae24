// Example: a WinForms window with the controls and dialogs of LannoNex.Controls: banner and title bar, a grid
// fed by a list provider, a lazy tree, a history combo box, and buttons that run the progress dialog and the progress
// report dialog over a background operation. `--auto` plays each job by itself, prints what happened and closes;
// before each window it prints "SHOT <name>" and waits 2 s, so a script can take a screenshot.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LannoNex.Controls;

namespace ControlsExample
{
    /// <summary>
    /// Builds every demo control in its constructor. Public methods and read-only properties let
    /// code outside the form run the jobs and inspect the grid, tree, log box and save folder.
    /// </summary>
    public class MainForm : Form
    {
        private readonly ApplicationBanner banner = new ApplicationBanner();
        private readonly TitleBar titleBar = new TitleBar();
        private readonly DemoGrid grid = new DemoGrid();
        private readonly DemoTree tree = new DemoTree();
        private readonly HistoryComboBox history = new HistoryComboBox();
        private readonly TextBox log = new TextBox();
        private readonly ContextMenuStrip nodeMenu = new ContextMenuStrip();
        private readonly DemoHistoryProvider historyProvider = new DemoHistoryProvider();
        /// <summary>
        /// Replaced by a new provider on each LoadRows call, so it always holds the provider of the
        /// latest load.
        /// </summary>
        private DemoListProvider provider;
        private readonly string saveFolder;

        public MainForm(string saveFolder)
        {
            this.saveFolder = saveFolder;
            Text = "LannoNex.Controls example";
            ClientSize = new Size(760, 520);

            banner.Dock = DockStyle.Top;
            // Three generated pictures: a 120x44 fuchsia picture with a gold circle, a 260x44 navy
            // picture with white text, and an 8x44 steel-blue strip that is plain because its two
            // colours are equal.
            banner.InitializeBanner(Picture(120, 44, Color.Fuchsia, Color.Gold, null), Picture(260, 44, Color.Navy, Color.White, "LannoNex Controls"),
                Picture(8, 44, Color.SteelBlue, Color.SteelBlue, null));
            titleBar.Dock = DockStyle.Top;
            titleBar.Prefix = "Example: ";
            titleBar.Text = "mailboxes";
            titleBar.SetSelection(true);

            // Back and fore colours are equal, so Picture draws nothing on them: each image is a
            // plain 16x16 square, green at index 0 and orange at index 1.
            ImageList kinds = new ImageList();
            kinds.Images.Add(Picture(16, 16, Color.SeaGreen, Color.SeaGreen, null));
            kinds.Images.Add(Picture(16, 16, Color.DarkOrange, Color.DarkOrange, null));
            grid.ColumnImageList = kinds;
            grid.SetBounds(230, 110, 520, 250);
            // Only LoadItemsAsync ends here; the foreground load logs its row count itself in
            // LoadRows.
            grid.LoadItemsCompleted += (s, e) => Log("grid: background load done, " + e.NumberOfItems + " rows, cancelled " + e.Cancelled);

            tree.SetBounds(10, 110, 210, 250);
            tree.DragSource = true;
            tree.AddNode(new DemoNode("Mail", 0), null);
            tree.AddNode(new DemoNode("Archive", 0), null);
            nodeMenu.Items.Add("Open");
            nodeMenu.Items.Add("Properties");
            // The same menu strip is given to whichever node asks for one.
            tree.ContextMenuNeeded += (s, e) => { e.Node.ContextMenuStrip = nodeMenu; Log("tree: menu asked for " + e.Node.Text); };
            tree.ContextItemClicked += (s, e) => Log("tree: '" + e.MenuItem.Text + "' clicked on " + e.Node.Text);
            // The drag data is cast to TreeNode, since the tree itself is the drag source.
            tree.ItemDropped += (s, e) => Log("tree: " + ((TreeNode)e.SourceData).Text + " dropped on " + e.TargetNode.Text);
            tree.AfterExpand += (s, e) => Log("tree: " + e.Node.Text + " expanded, loads " + ((DemoNode)e.Node).Loads);

            history.SetBounds(10, 370, 210, 21);
            history.HistoryProvider = historyProvider;
            history.MaxHistoryCount = 3;
            // Unlike the other buttons, this one is kept in a local and added through AddRange
            // below.
            Button remember = Button("Remember", 230, 368, (s, e) => Remember(history.Text));

            Controls.Add(Button("Load rows", 320, 368, (s, e) => LoadRows(false)));
            Controls.Add(Button("Load in background", 410, 368, (s, e) => LoadRows(true)));
            Controls.Add(Button("Progress...", 540, 368, (s, e) => RunProgress(false)));
            Controls.Add(Button("Report...", 630, 368, (s, e) => RunReport()));
            log.SetBounds(10, 400, 740, 110);
            log.Multiline = true;
            log.ScrollBars = ScrollBars.Vertical;
            log.ReadOnly = true;
            // Docked controls added later are laid out first, so the banner sits at the very top
            // with the title bar under it. The other controls use fixed bounds from y 110, below
            // both bars.
            Controls.AddRange(new Control[] { grid, tree, history, remember, log, titleBar, banner });
        }

        public void Log(string line)
        {
            // Also written to the console, so a run without a visible window still shows what
            // happened.
            log.AppendText(line + Environment.NewLine);
            Console.WriteLine(line);
        }

        public void LoadRows(bool background)
        {
            provider = new DemoListProvider(24, 20);
            // The background load's outcome is logged by the LoadItemsCompleted handler.
            if (background) grid.LoadItemsAsync(provider, new SizeFormatProvider());
            else
            {
                grid.LoadItems(provider, new SizeFormatProvider());
                Log("grid: loaded " + grid.RowCount + " rows");
            }
        }

        public void Remember(string text)
        {
            history.Text = text;
            history.UpdateHistoryStrings();
            Log("history: " + string.Join(", ", historyProvider.Strings.Cast<string>()));
        }

        /// <summary>A worker copies 50 "files": a percentage bar and a marquee bar, updated until done or cancelled.</summary>
        public void RunProgress(bool waitForCancel)
        {
            // CreateOperation is called on the UI thread, so the operation it returns is tied to
            // this thread's synchronization context.
            AsyncOperationInfo op = new AsyncOperationInfo("Copying files", true, AsyncOperationManager.CreateOperation(null), null);
            Thread worker = new Thread(() =>
            {
                AsyncOperationProgressProvider p = new AsyncOperationProgressProvider();
                p.AsyncOperationInfo = op;
                try
                {
                    p.CheckHold();
                    int copy = p.AddProgress("Copying", 1, 0, false, ProgressStageType.Percentage);
                    p.AddProgress("Checking the copies", 1, 0, true, ProgressStageType.Marquee);
                    // Without waitForCancel the loop stops after 50 steps or on cancel; with it,
                    // it runs until cancelled. Math.Min caps the text and percentage: i = 37 gives
                    // "file 37 of 50" at 74, and i = 60 gives "file 50 of 50" at 100.
                    for (int i = 1; (i <= 50 || waitForCancel) && !p.Canceled; i++)
                    {
                        p.CheckHold();
                        p.ReportProgress(copy, "Copying file " + Math.Min(i, 50) + " of 50", Math.Min(i * 2, 100), null, ReportProgressMethod.Async);
                        Thread.Sleep(60);
                    }
                }
                finally
                {
                    // Runs even when CheckHold or ReportProgress throws, so the operation is
                    // always marked complete.
                    op.ProgressComplete();
                }
            });
            worker.IsBackground = true;
            worker.Start();
            // Modal: blocks until the dialog closes while the worker keeps reporting.
            new ProgressDialog { ShowTipOfTheDay = false }.ShowDialog(this, op);
            Log("progress: dialog closed, operation cancelled " + op.Canceled);
            // The worker is joined before Dispose, so it is done with op before op is disposed.
            worker.Join();
            op.Dispose();
        }

        /// <summary>A worker checks 12 mailboxes and adds a report line for each; Save writes the report.</summary>
        public void RunReport()
        {
            AsyncOperationInfo op = new AsyncOperationInfo("Checking mailboxes", true, AsyncOperationManager.CreateOperation(null), null);
            Thread worker = new Thread(() =>
            {
                AsyncOperationProgressProvider p = new AsyncOperationProgressProvider();
                p.AsyncOperationInfo = op;
                p.CheckHold();
                int id = p.AddProgress("Checking", 1, 0, true, ProgressStageType.Percentage);
                for (int i = 1; i <= 12 && !p.Canceled; i++)
                {
                    p.CheckHold();
                    // Integer percentage: i = 1 gives 8, i = 5 gives 41, and i = 12 gives 100.
                    p.ReportProgress(id, "Checking mailbox " + i + " of 12", i * 100 / 12, null, ReportProgressMethod.Async);
                    // Mailboxes 5 and 10 are reported as warnings, the rest as informational. Each
                    // detail line ends in CRLF.
                    p.ReportProgress(id, null, i * 100 / 12, new ProgressInfoDetail("Mailbox " + i + ": " + (i % 5 == 0 ? "quota warning" : "ok") + "\r\n",
                        i % 5 == 0 ? ProgressType.Warning : ProgressType.Informational), ReportProgressMethod.Async);
                    Thread.Sleep(50);
                }
                op.ProgressComplete();
            });
            worker.IsBackground = true;
            worker.Start();
            ProgressReportDialog dialog = new ProgressReportDialog(saveFolder, "mailbox-report.txt", "Save the report");
            dialog.SaveReportPathChanged += (s, e) => Log("report: saved in " + e.SaveReportPath);
            dialog.ShowDialog(this, op);
            worker.Join();
            op.Dispose();
        }

        private static Button Button(string text, int x, int y, EventHandler click)
        {
            Button b = new Button { Text = text, Location = new Point(x, y), AutoSize = true };
            b.Click += click;
            return b;
        }

        private static Bitmap Picture(int w, int h, Color back, Color fore, string text)
        {
            Bitmap b = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(b))
            using (Brush brush = new SolidBrush(fore))
            {
                g.Clear(back);
                // Text is drawn at (6, 10). Otherwise, when the colours differ, a circle of
                // diameter h - 8 is centred horizontally: for 120x44 it lies at x 42, y 4, size
                // 36.
                if (text != null) g.DrawString(text, new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold), brush, 6, 10);
                else if (back != fore) g.FillEllipse(brush, w / 2 - h / 2 + 4, 4, h - 8, h - 8);
            }
            return b;
        }

        public DemoGrid Grid { get { return grid; } }
        public DemoTree Tree { get { return tree; } }
        public TextBox LogBox { get { return log; } }
        public string SaveFolder { get { return saveFolder; } }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool auto = args.Contains("--auto");
            // The first argument not starting with "--" is the save folder, else the temp folder.
            // "--auto D:\out" gives auto mode and D:\out.
            string folder = args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.GetTempPath();
            Application.EnableVisualStyles();
            MainForm form = new MainForm(folder);
            if (auto) new AutoRun(form).Start();
            Application.Run(form);
            // Read after the window has closed, so anything AutoRun flagged gives exit code 1.
            return AutoRun.Failed ? 1 : 0;
        }
    }
}
