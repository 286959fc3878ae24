/*
 * A virtual-mode DataGridView that takes its columns, row count, sort order and every cell value
 * from an IListProvider, and turns header clicks, column moves and resizes, right-clicks, keys and
 * drag gestures into provider calls or public events. Loading either runs on the calling thread or
 * goes through a delegate BeginInvoke worker that initialises the provider and counts rows, then
 * posts the result back through an AsyncOperation so the grid is rebuilt on the thread that
 * started the load. Most reads and swaps of the provider, opInfo and the columns happen under
 * asyncLock, while eventId stamps each load so that a completion arriving after a later clear or
 * load is ignored. resetEvent pairs a running load with the next clear: clearing waits for the
 * worker's callback before tearing the grid down, and mouse handling is skipped while opInfo marks
 * a load in progress.
 */
namespace LannoNex.Controls {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;
	using System.Threading;

	using System.Runtime.InteropServices;

	using LannoNex.Diagnostics;

	/// <summary>
	/// No rows are stored in the grid: VirtualMode is on, so RowCount alone sizes the grid and each
	/// visible cell is fetched through CellValueNeeded.
	/// </summary>
	public class LannoNexDataGridView : DataGridView {
		/// <summary>
		/// Used only by OnKeyDown, to send this control's own window a key-down for the Up arrow.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern uint SendMessage(IntPtr handle, ushort msg, uint wParam, uint lParam);

		/// <summary>
		/// Extra pixels added to a measured header width or image width so the sort arrow fits
		/// beside it.
		/// </summary>
		private const int SORT_GLYPH_WIDTH = 30;

		private const ushort WM_KEYDOWN = 0x0100;
		private const uint VK_UP = 0x26;

		private bool dragSource;

		/// <summary>
		/// Drag threshold box centred on a mouse-down over a selected row, with Rectangle.Empty
		/// meaning no drag is armed. OnMouseMove raises BeginDrag once the pointer leaves it, and
		/// OnMouseUp disarms it.
		/// </summary>
		private Rectangle dragBoxFromMouseDown;
		private Point screenOffset;
		private IListProvider listProvider;

		private IAsyncResult asyncResult;
		/// <summary>
		/// Non-null from the start of an async load until its completion callback or a clear.
		/// LoadingList and the Arrange Columns menu use it as the "load in progress" flag.
		/// </summary>
		private AsyncOperationInfo opInfo;

		private delegate void AsyncCompletedEventHandler(object sender, DataGridViewLoadItemsCompletedEventArgs e);
		private event AsyncCompletedEventHandler AsyncCompleted;

		private delegate void LoadItemsEventHandler(AsyncOperationInfo opInfo, IListProvider asyncListProvider);
		/// <summary>
		/// Starts signalled so the first cancel does not block. CancelAndWaitForAsync waits on it
		/// and then resets it; it is set again by ClearGrid(true) or by a finished worker's
		/// callback.
		/// </summary>
		private ManualResetEvent resetEvent = new ManualResetEvent(true);

		private ImageList columnImageList;

		/// <summary>
		/// Stays -1 until OnCellPainting paints a header cell, so before the first paint no
		/// right-click counts as a header click.
		/// </summary>
		private int headerHeight = -1;

		private object asyncLock = new object();
		/// <summary>
		/// Load generation counter. Each cancel, clear and async start increments it. A started
		/// load carries the value as its user state, and its completion fills the grid only if the
		/// value still matches; after a match it drops back to -1.
		/// </summary>
		private long eventId = -1;

		private ICellFormatProvider formatProvider;

		/// <summary>
		/// Created once, so each posted completion is delivered to AsyncOperationCompleted on the
		/// context the load captured.
		/// </summary>
		private SendOrPostCallback onAsyncCompletedDelegate;

		private IContainer components;

		#region event definitions
		[Description("This is fired when a context menu is needed"), Browsable(true)]
		public event EventHandler<DataGridContextMenuNeededEventArgs> ContextMenuNeeded;

		[Browsable(true), Description("This is fired when a drag action has begun")]
		public event EventHandler<EventArgs> BeginDrag;

		[Browsable(true), Description("This is fired when the user presses the Enter key and items are selected in the grid.")]
		public event EventHandler<DataGridViewLoadItemsCompletedEventArgs> LoadItemsCompleted;

		[Description("This is fired when the user presses the Enter key and items are selected in the grid."), Browsable(true)]
		public event EventHandler<EventArgs> OpenSelectedItems;

		[Browsable(true), Description("This is fired from the arrange columns dialog if the user hits F1 or clicks the help button.")]
		public event EventHandler<EventArgs> ArrangeColumnsHelpRequested;
		#endregion

		/// <summary>
		/// Cached count of selected rows, where null means stale. OnSelectionChanged nulls it and
		/// SelectedRowCount refills it.
		/// </summary>
		private Nullable<int> selectedRowCount = null;

		#region constructors
		/// <summary>
		/// Selection colours start as the unfocused greys that the Leave handler also sets; Enter
		/// swaps them for highlight colours.
		/// </summary>
		public LannoNexDataGridView() {
			InitializeComponent();

			this.DefaultCellStyle.SelectionBackColor = SystemColors.Control;
			this.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;

			AllowSorting = true;
			ArrangeColumnsEnabled = true;

			onAsyncCompletedDelegate = new SendOrPostCallback(AsyncOperationCompleted);
			this.AsyncCompleted += new AsyncCompletedEventHandler(LannoNexDataGridView_AsyncCompleted);
		}
		#endregion

		#region public methods
		/// <summary>
		/// Synchronous load. It clears the grid, which waits for any running async load, then runs
		/// Init and the column and row setup on the calling thread under asyncLock. A null provider
		/// leaves the grid empty. The wait cursor is restored in finally even if Init or setup
		/// throws.
		/// </summary>
		public void LoadItems(IListProvider listProvider, ICellFormatProvider formatProvider) {
			const string methodName = "LannoNexDataGridView::LoadItems";
			Logger.MethodStart(methodName);

			System.Windows.Forms.Cursor current = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try {
				this.ClearGrid();

				lock (asyncLock) {
					this.listProvider = listProvider;
					this.formatProvider = formatProvider;

					if (this.listProvider != null) {
						this.listProvider.Init();
						SetupGridData(this.listProvider);
					}
				}
			} finally {
				Cursor.Current = current;
			}
			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// Starts a background load and returns at once. With a provider, ClearGrid(false) leaves
		/// resetEvent unsignalled, so the next cancel or clear blocks until this load's completion
		/// callback signals it. A null provider starts no load, so the clear signals it itself.
		/// </summary>
		public void LoadItemsAsync(IListProvider listProvider, ICellFormatProvider formatProvider) {
			const string methodName = "LannoNexDataGridView::LoadItemsAsync";
			Logger.MethodStart(methodName);

			ClearGrid(listProvider == null);

			lock(asyncLock) {
				this.listProvider = listProvider;
				this.formatProvider = formatProvider;

				if (this.listProvider != null) {
					// Example: starting from eventId -1, the cancel and the clear inside ClearGrid
					// raise it to 0 and 1, and this step raises it to 2, so the operation's user
					// state is 2.
					Interlocked.Increment(ref eventId);

					// CreateOperation captures the synchronization context current on this thread,
					// and the worker's Post delivers the completion there. Grid setup happens in
					// that completion, so the call belongs on the UI thread.
					AsyncOperation operation = AsyncOperationManager.CreateOperation(Interlocked.Read(ref eventId));
					this.opInfo = new AsyncOperationInfo("LoadItemsAsync", true, operation, Interlocked.Read(ref eventId));

					LoadItemsEventHandler handler = new LoadItemsEventHandler(LoadItemsAsyncWorker);
					AsyncCallback callBack = new AsyncCallback(LoadItemsCompleteCallBack);
					// BeginInvoke runs LoadItemsAsyncWorker on a thread-pool thread and calls
					// LoadItemsCompleteCallBack when the worker returns.
					this.asyncResult = handler.BeginInvoke(opInfo, this.listProvider, callBack, null);
				}
			}
			Logger.MethodEnd(methodName);
		}

		public void ClearGrid() {
			ClearGrid(true);
		}
		#endregion

		#region private methods
		/// <summary>
		/// The order matters. The running load is cancelled and awaited before rows, columns and
		/// the provider are dropped, so the worker has returned before the provider's Clear runs.
		/// Incrementing eventId afterwards turns any completion still queued for the UI thread into
		/// a stale one.
		/// </summary>
		private void ClearGrid(bool setEvent) {
			this.CancelAndWaitForAsync();

			lock (asyncLock) {
				this.RowCount = 0;
				this.Columns.Clear();
				this.Refresh();

				if (this.listProvider != null) {
					this.listProvider.Clear();
					this.listProvider = null;
				}

				this.opInfo = null;
				Interlocked.Increment(ref eventId);
			}

			if (setEvent) {
				resetEvent.Set();
			}
		}

		/// <summary>
		/// Builds the columns from the provider's current column list, then sets RowCount from
		/// GetCount. In virtual mode, setting RowCount is what makes the grid start requesting cell
		/// values.
		/// </summary>
		private void SetupGridData(IListProvider listProvider) {
			const string methodName = "LannoNexDataGridView::SetupGridData";
			Logger.MethodStart(methodName);

			SetupColumns(listProvider.GetCurrentColumns());
			
			if (listProvider != null) {
				this.RowCount = listProvider.GetCount();
			}
			
			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// Rebuilds every column from the list. Each column is read-only, sorted programmatically
		/// and sized from the list entry's width. With a null or empty list the grid keeps no
		/// columns and an error is logged. A missing width is computed here and written back to the
		/// IListColumn, so later rebuilds reuse it.
		/// </summary>
		private void SetupColumns(List<IListColumn> listColumns) {
			const string methodName = "LannoNexDataGridView::SetupColumns";
			Logger.MethodStart(methodName);

			lock (asyncLock) {
				this.RowCount = 0;
				this.Refresh();
				this.Columns.Clear();

				if (listColumns == null || listColumns.Count == 0) {
					Logger.Write(string.Format("{0}: {1}", methodName, "there are no listColumns to setup"), System.Diagnostics.TraceLevel.Error);
					return;
				}

				foreach (IListColumn c in listColumns) {
					DataGridViewColumn col = null;
					
					DataGridViewCellStyle style;
					Graphics g;
					SizeF size;
							

					if (ListColumnType.Image == c.ColumnType) {
						col = new DataGridViewColumn(new DataGridViewImageCell());

						style = new DataGridViewCellStyle();
						style.Alignment = DataGridViewContentAlignment.MiddleCenter;
						col.DefaultCellStyle = style;
						col.DefaultCellStyle.NullValue = null;

						// Example: 16-pixel images give 16 + 30 = 46. An image column therefore
						// needs either its own width or ColumnImageList set before setup, because
						// Width.Value is read below.
						if (c.Width == null && this.columnImageList != null) {
							c.Width = this.columnImageList.ImageSize.Width + SORT_GLYPH_WIDTH;
						}
					} else {
						col = new DataGridViewColumn(new DataGridViewTextBoxCell());

						style = new DataGridViewCellStyle();
						col.DefaultCellStyle = style;

						// Example: a header text measuring 72.6 px in the header font gives
						// (int)72.6 + 30 = 102.
						if (c.Width == null) {
							g = this.CreateGraphics();
							size = g.MeasureString(c.DisplayName, this.ColumnHeadersDefaultCellStyle.Font);
							g.Dispose();
							c.Width = (int)size.Width + SORT_GLYPH_WIDTH;
						}
					}
					
					col.ReadOnly = true;
					col.SortMode = DataGridViewColumnSortMode.Programmatic;
					col.FillWeight = 1;
					col.Width = c.Width.Value;
					col.Visible = c.Visible;
					col.Name = c.Name;
					col.HeaderText = c.DisplayName;

					this.Columns.Add(col);
				}

				// After a rebuild the provider's remembered sort is applied again. The glyph is
				// restored and the provider re-sorts, but only if that column still exists and
				// sorting is allowed.
				if (listProvider != null && listProvider.SortedColumnName != null && AllowSorting) {
					DataGridViewColumn sortedColumn = this.Columns[listProvider.SortedColumnName];
					if (sortedColumn != null) {
						sortedColumn.HeaderCell.SortGlyphDirection = this.listProvider.SortedOrder;
						listProvider.Sort(this.listProvider.SortedColumnName, listProvider.SortedOrder);
					}
				}
			}
			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// Flags the running load as cancelled, if there is one, then blocks until resetEvent is
		/// set and resets it. It returns true only when a load was flagged. Cancel only sets a flag
		/// that the worker checks, so the wait is what guarantees the worker has returned.
		/// </summary>
		private bool CancelAndWaitForAsync() {
			const string methodName = "LannoNexDataGridView::CancelAndWaitForAsync";
			Logger.MethodStart(methodName + ": " + Interlocked.Read(ref eventId).ToString());
			bool returnValue = false;
			lock(asyncLock) {
				Interlocked.Increment(ref this.eventId);
				Logger.Write(string.Format("{0} - eventID: {1}", methodName, Interlocked.Read(ref eventId)));
				if (opInfo != null && this.listProvider != null) {
					Logger.Write(string.Format("{0}: {1}", Thread.CurrentThread.ManagedThreadId, methodName + " Cancel Set"), System.Diagnostics.TraceLevel.Verbose);

					opInfo.Cancel();
					returnValue = true;
				}
			}

			Logger.Write("CancelAndWaitForAsync Waiting...");

			// The wait sits outside the lock because LoadItemsCompleteCallBack takes asyncLock
			// before it sets the event. When no load has started since the last set, this returns
			// at once.
			resetEvent.WaitOne();
			// The event is left unsignalled, and the caller decides whether to set it again.
			resetEvent.Reset();

			Logger.MethodEnd(methodName + ": " + Interlocked.Read(ref eventId).ToString());
			return returnValue;
		}

		/// <summary>
		/// Asks subscribers for a menu through ContextMenuNeeded and shows the strip they put in
		/// the args at the given client point. Nothing is shown while a load runs or when no
		/// subscriber supplies a strip.
		/// </summary>
		private void DisplayContextMenu(Point displayPoint) {
			if (LoadingList()) {
				return;
			}

			DataGridContextMenuNeededEventArgs args = new DataGridContextMenuNeededEventArgs();
			OnContextMenuNeeded(args);
			
			if (args.MenuStrip != null) {
				args.MenuStrip.Show(this.PointToScreen(displayPoint));
			}
		}
		#endregion

		#region protected methods
		/// <summary>
		/// A left click on a header sorts through the provider. Clicking the sorted column again
		/// flips Ascending to Descending, and anything else to Ascending. A different column clears
		/// the old glyph and starts Ascending. Example: clicking Name twice gives Ascending and
		/// then Descending, and clicking Date next gives Date Ascending with Name's arrow removed.
		/// Nothing is sorted with no rows or no provider.
		/// </summary>
		protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e) {
			const string methodName = "LannoNexDataGridView::OnColumnHeaderMouseClick";
			Logger.MethodStart(methodName);

			// check to see if this was the 'sort-click'
			if (e.Button == MouseButtons.Left && AllowSorting) {
				Cursor cursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				try {
					lock(asyncLock) {
						if (this.Rows.Count > 0 && this.listProvider != null) {
							DataGridViewColumn newColumn = this.Columns[e.ColumnIndex];
							DataGridViewColumn oldColumn = null;

							this.ClearSelection();

							if (this.listProvider.SortedColumnName != null) {
								oldColumn = this.Columns[this.listProvider.SortedColumnName];
							}

							if (e.ColumnIndex > -1) {
								SortOrder order = SortOrder.None;
								if (oldColumn != null && (oldColumn.Name == newColumn.Name)) {
									order = SortOrder.Ascending;
									if (listProvider.SortedOrder == SortOrder.Ascending) {
										order = SortOrder.Descending;
									}
								} else {
									if (oldColumn != null) {
										oldColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
									}
									order = SortOrder.Ascending;
								}

								// Sort the the data.
								this.listProvider.Sort(newColumn.Name, order);

								newColumn.HeaderCell.SortGlyphDirection = order;
								// The repaint requests the visible cells again, now in the
								// provider's new order. The first row is then selected because
								// ClearSelection ran earlier.
								this.Refresh();

								if (this.Rows != null && this.Rows.Count > 0) {
									this.Rows[0].Selected = true;
								}
							}
						}
					}
				} finally {
					Cursor.Current = cursor;
				}
			}

			base.OnColumnHeaderMouseClick(e);
			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// A plain press on an already selected row of a drag source arms a drag and skips base
		/// handling, so a multi-row selection survives to be dragged. Any other press, or one with
		/// Ctrl or Shift, disarms it and gets normal grid behaviour. Example: with a 4x4 DragSize,
		/// a press at (100, 50) arms the box (98, 48, 4, 4).
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			const string methodName = "LannoNexDataGridView::OnMouseDown";
			Logger.MethodStart(methodName);

			if (LoadingList()) {
				return;
			}

			DataGridView.HitTestInfo hti = this.HitTest(e.X, e.Y);
			if (this.DragSource && hti.RowIndex > -1 && hti.ColumnIndex > -1 &&
				this.SelectedRows.Contains(this.Rows[hti.RowIndex]) &&
				(Control.ModifierKeys & Keys.Control) != Keys.Control &&
				(Control.ModifierKeys & Keys.Shift) != Keys.Shift) {

				// Remember the point where the mouse down occurred. 
				// The DragSize indicates the size that the mouse can move 
				// before a drag event should be started.                
				Size dragSize = SystemInformation.DragSize;

				// Create a rectangle using the DragSize, with the mouse position being
				// at the center of the rectangle.
				dragBoxFromMouseDown =
					new Rectangle(new Point(e.X - (dragSize.Width / 2),
						e.Y - (dragSize.Height / 2)), dragSize);
			} else {
				// Reset the rectangle if the mouse is not over a selected row in the grid.
				dragBoxFromMouseDown = Rectangle.Empty;

				base.OnMouseDown(e);
			}
			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// Completes a press that armed a drag but never left the box. It acts as the plain click
		/// that OnMouseDown held back, reducing the selection to the clicked row and making the
		/// clicked cell current. Outside a load the box is then disarmed.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			const string methodName = "LannoNexDataGridView::OnMouseUp";
			Logger.MethodStart(methodName);

			if (LoadingList()) {
				return;
			}

			DataGridView.HitTestInfo hti = this.HitTest(e.X, e.Y);

			if (e.Button != MouseButtons.Right &&
				(Control.ModifierKeys & Keys.Control) != Keys.Control &&
				(Control.ModifierKeys & Keys.Shift) != Keys.Shift &&
				dragBoxFromMouseDown != Rectangle.Empty &&
				dragBoxFromMouseDown.Contains(e.X, e.Y)) {

				this.ClearSelection();
				this.Rows[hti.RowIndex].Selected = true;
				this.CurrentCell = this.Rows[hti.RowIndex].Cells[hti.ColumnIndex];
			}

			this.dragBoxFromMouseDown = Rectangle.Empty;
			base.OnMouseUp(e);
			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// The grid starts no drag-and-drop itself. It only raises BeginDrag while the left button
		/// is held and the pointer is outside the armed box.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			if (LoadingList()) {
				return;
			}

			// see if someone wants to start a drag
			if (((e.Button & MouseButtons.Left) == MouseButtons.Left) &&
				(dragBoxFromMouseDown != Rectangle.Empty) && !dragBoxFromMouseDown.Contains(e.X, e.Y)) {
				// Proceed with the drag and drop.
				screenOffset = SystemInformation.WorkingArea.Location;
				List<int> indexes = new List<int>();
				
				foreach (System.Windows.Forms.DataGridViewRow row in this.SelectedRows) {
					indexes.Add(row.Index);
				}

				OnBeginDrag(new EventArgs());
			}

			base.OnMouseMove(e);
		}

		/// <summary>
		/// Routes right-clicks. Above headerHeight, the header band measured while painting, it
		/// shows the Arrange Columns menu when that is enabled. Below it, focus moves here and a
		/// row that was not already selected becomes the only selection, so a right-click inside a
		/// multi-selection keeps it. The caller's context menu is shown either way.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e) {
			const string methodName = "LannoNexDataGridView::OnMouseClick";
			Logger.MethodStart(methodName);
			base.OnMouseClick(e);

			if (LoadingList()) {
				return;
			}

			if (e.Button == MouseButtons.Right) {
				if (e.Y < headerHeight) {
					if (ArrangeColumnsEnabled) {
						this.arrangeColumnsContextMenuStrip.Show(this, e.Location);
					}
				} else {
					this.Focus();
					this.ContextMenuStrip = null;
					DataGridView.HitTestInfo hti = this.HitTest(e.X, e.Y);

					// A click below the last row hits no row, so no menu is shown.
					if (hti.RowIndex >= 0) {
						if (!this.Rows[hti.RowIndex].Selected) {
							this.ClearSelection();
							this.Rows[hti.RowIndex].Selected = true;
							// On the row header the column index is -1, and there is no cell to make current.
							if (hti.ColumnIndex >= 0) {
								this.CurrentCell = this.Rows[hti.RowIndex].Cells[hti.ColumnIndex];
							}
						}

						DisplayContextMenu(new Point(e.X, e.Y));
					}
				}
			}
			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// Records the header height for OnMouseClick. It also owner-draws the headers of image
		/// columns when an image list is set: a raised face with shadow lines on the top, bottom
		/// and right, highlight lines on the top and left, and the column's image centred. Handled
		/// skips the default header painting, so these headers show no text or sort glyph.
		/// </summary>
		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) {
			base.OnCellPainting(e);

			lock(asyncLock) {
				if (e.RowIndex == -1) {
					headerHeight = e.CellBounds.Height;
				}

				if (e.ColumnIndex >= 0 && e.RowIndex == -1) {
					string colName = this.Columns[e.ColumnIndex].Name;
					ListProviderColumns cols = this.listProvider.GetCurrentColumns();
					int index = cols.IndexOf(colName);
					if (index >= 0 && cols[index].ColumnType == ListColumnType.Image && this.columnImageList != null) {
						e.Graphics.FillRectangle(SystemBrushes.ButtonFace, e.CellBounds);
						using (Pen shadow = new Pen(SystemColors.ButtonShadow)) {
							e.Graphics.DrawLine(shadow, e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Right, e.CellBounds.Top);
							e.Graphics.DrawLine(shadow, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1);
							e.Graphics.DrawLine(shadow, e.CellBounds.Right - 1, e.CellBounds.Top + 3, e.CellBounds.Right - 1, e.CellBounds.Bottom - 3);
						}
						using (Pen highlight = new Pen(SystemColors.ButtonHighlight)) {
							e.Graphics.DrawLine(highlight, e.CellBounds.Left, e.CellBounds.Top + 1, e.CellBounds.Right, e.CellBounds.Top + 1);
							e.Graphics.DrawLine(highlight, e.CellBounds.Left, e.CellBounds.Top + 3, e.CellBounds.Left, e.CellBounds.Bottom - 3);
						}

						// Example: a 46-pixel-wide header at x 200 with 16-pixel images gives x =
						// 200 + 23 - 8 = 215.
						int x = e.CellBounds.Left + e.CellBounds.Width / 2 - this.columnImageList.ImageSize.Width / 2;
						int y = e.CellBounds.Top + e.CellBounds.Height / 2 - this.columnImageList.ImageSize.Height / 2;

						e.Graphics.DrawImage(this.columnImageList.Images[cols[index].ImageIndex], x, y);
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Ctrl+Shift+Home is swallowed and replaced by an Up-arrow WM_KEYDOWN sent to this window.
		/// SendMessage is synchronous, so OnKeyDown is re-entered with that key. The Apps key
		/// scrolls the first entry of SelectedRows into view and opens the context menu at its
		/// first cell. Enter raises OpenSelectedItems and skips base handling. Other keys get
		/// normal grid handling.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			const string methodName = "LannoNexDataGridView::OnKeyDown";
			Logger.MethodStart(methodName);
			
			if (e.KeyCode == Keys.Home && e.Shift && e.Control) {
				e.Handled = true;
				SendMessage(this.Handle, WM_KEYDOWN, VK_UP, 0);
			} else if (e.KeyCode == Keys.Apps) {
				if (this.SelectedRows != null && this.SelectedRows.Count > 0) {
					if (!this.SelectedRows[0].Displayed) {
						this.FirstDisplayedScrollingRowIndex = this.SelectedRows[0].Index;
					}
					
					Rectangle rect = this.GetCellDisplayRectangle(0, this.SelectedRows[0].Index, true);
					this.DisplayContextMenu(new Point(rect.X, rect.Y));
				}

				e.Handled = true;
			} else if (e.KeyCode == Keys.Return) {
				OnOpenSelectedItems(new EventArgs());

				e.Handled = true;
			} else {
				base.OnKeyDown(e);
			}
			Logger.MethodEnd(methodName);
		}

		protected override void OnCellDoubleClick(DataGridViewCellEventArgs e) {
			const string methodName = "LannoNexDataGridView.OnCellDoubleClick";
			Logger.MethodStart(methodName, e);

			base.OnCellDoubleClick(e);

			// A double-click on a header has row index -1 and opens nothing.
			if (e.RowIndex >= 0) {
				OnOpenSelectedItems(new EventArgs());
			}
			Logger.MethodEnd(methodName);
		}

		protected override void OnSelectionChanged(EventArgs e) {
			selectedRowCount = null;
			base.OnSelectionChanged(e);
		}

		/// <summary>
		/// Derived grids can override these raisers. Each one passes this grid as sender and does
		/// nothing when there are no subscribers.
		/// </summary>
		protected virtual void OnContextMenuNeeded(DataGridContextMenuNeededEventArgs e) {
			if (ContextMenuNeeded != null) {
				ContextMenuNeeded(this, e);
			}
		}

		protected virtual void OnBeginDrag(EventArgs e) {
			if (BeginDrag != null) {
				BeginDrag(this, e);
			}
		}

		protected virtual void OnOpenSelectedItems(EventArgs e) {
			if (OpenSelectedItems != null) {
				OpenSelectedItems(this, e);
			}
		}

		protected virtual void OnArrangeColumnsHelpRequested(EventArgs e) {
			if (ArrangeColumnsHelpRequested != null) {
				ArrangeColumnsHelpRequested(this, e);
			}
		}
		#endregion

		#region async worker methods
		/// <summary>
		/// Runs on the pool thread. The provider holds opInfo while Init runs. If no cancel has
		/// been seen by then, the row count is read and posted back; a cancel seen here posts
		/// nothing, so LoadItemsCompleted is not raised for that load. An exception is posted with
		/// the args instead of a count. The finally detaches opInfo from the provider and disposes
		/// it.
		/// </summary>
		private void LoadItemsAsyncWorker(AsyncOperationInfo opInfo, IListProvider asyncListProvider) {
			const string methodName = "LannoNexDataGridView::LoadItemsAsyncWorker";
			Logger.MethodStart(methodName + ": " + Interlocked.Read(ref eventId).ToString());

			int count = 0;
			try {
				if (asyncListProvider != null) {
					asyncListProvider.AsyncOperationInfo = opInfo;
					asyncListProvider.Init();
				}

				if (!opInfo.Canceled) {
					if (listProvider != null) {
						count = asyncListProvider.GetCount();
					}

					opInfo.Post(this.onAsyncCompletedDelegate, new DataGridViewLoadItemsCompletedEventArgs(count, null, opInfo.Canceled, opInfo.UserState));
				}
			} catch (Exception ex) {
				opInfo.Post(this.onAsyncCompletedDelegate, new DataGridViewLoadItemsCompletedEventArgs(count, ex, opInfo.Canceled, opInfo.UserState));
			} finally {
				if (asyncListProvider != null) {
					asyncListProvider.AsyncOperationInfo = null;
				}

				opInfo.Dispose();
			}

			Logger.MethodEnd(methodName + ": " + Interlocked.Read(ref eventId).ToString());
		}

		/// <summary>
		/// Runs on the worker thread after LoadItemsAsyncWorker returns. Clearing opInfo ends
		/// LoadingList's busy state, and only then is resetEvent set, which releases a
		/// CancelAndWaitForAsync blocked in ClearGrid. The posted completion is delivered to the UI
		/// thread independently of this callback.
		/// </summary>
		private void LoadItemsCompleteCallBack(IAsyncResult ar) {
			const string methodName = "LannoNexDataGridView::LoadItemsCompleteCallBack";
			Logger.MethodStart(methodName + ": " + Interlocked.Read(ref this.eventId).ToString());

			lock (asyncLock) {
				this.opInfo = null;
			}

			LoadItemsEventHandler handler = (LoadItemsEventHandler)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
			handler.EndInvoke(ar);

			resetEvent.Set();

			Logger.MethodEnd(methodName + ": " + Interlocked.Read(ref this.eventId).ToString());
		}

		// This method is invoked via the AsyncOperation object,
		// so it is guaranteed to be executed on the correct thread.
		private void AsyncOperationCompleted(object operationState) {
			const string methodName = "LannoNexDataGridView::AsyncOperationCompleted";
			Logger.MethodStart(methodName + ": " + Interlocked.Read(ref eventId).ToString());

			// A null args object is passed on as null; the handler then skips grid setup but still
			// raises LoadItemsCompleted.
			DataGridViewLoadItemsCompletedEventArgs e = operationState as DataGridViewLoadItemsCompletedEventArgs;

			if (this.AsyncCompleted != null) {
				this.AsyncCompleted(this, e);
			}

			Logger.MethodEnd(methodName + ": " + Interlocked.Read(ref eventId).ToString());
		}

		/// <summary>
		/// Fills the grid only when the completion belongs to the newest load, meaning its user
		/// state equals eventId, which any later cancel, clear or load would have changed. Example:
		/// a load started with id 2 that completes after ClearGrid raised eventId to 4 is ignored.
		/// The count in the args is not used here, because SetupGridData asks the provider again.
		/// LoadItemsCompleted is raised for stale, cancelled and failed completions too.
		/// </summary>
		private void LannoNexDataGridView_AsyncCompleted(object sender, DataGridViewLoadItemsCompletedEventArgs args) {
			const string methodName = "LannoNexDataGridView::LannoNexDataGridView_AsyncCompleted";
			Logger.MethodStart(methodName);

			lock (asyncLock) {
				if (args != null && (args.UserState is long) && ((long)args.UserState) == this.eventId) {
					if (!args.Cancelled && args.Error == null) {
						SetupGridData(listProvider);
					}
					this.eventId = -1;
				}
			}

			if (this.LoadItemsCompleted != null) {
				this.LoadItemsCompleted(this, args);
			}

			Logger.MethodEnd(methodName);
		}
		#endregion

		#region public properties
		/// <summary>
		/// Only when this is true does a press on a selected row arm a drag in OnMouseDown.
		/// </summary>
		[Description("Tells the control if it allows items to dragged for a copy operation")]
		public bool DragSource {
			get { return dragSource; }
			set { dragSource = value; }
		}

		[Description("The imageList that the grid will use to draw image columns")]
		public ImageList ColumnImageList {
			get { return columnImageList; }
			set { columnImageList = value; }
		}

		public IListProvider ListProvider {
			get { return this.listProvider; }
		}

		/// <summary>
		/// Counts the rows in the Selected state once and returns the cached result until the
		/// selection changes.
		/// </summary>
		public int SelectedRowCount {
			get {
				if (selectedRowCount != null) {
					return (int)selectedRowCount;
				}

				selectedRowCount = this.Rows.GetRowCount(DataGridViewElementStates.Selected);
				return (int)selectedRowCount;
			}
		}

		/// <summary>
		/// Checked on header clicks and when a rebuild reapplies the provider's sort. The
		/// constructor sets it to true to match the DefaultValue.
		/// </summary>
		[DefaultValue(true), Description("Allows the datagrid to be sortable when clicking on the row headers")]
		public bool AllowSorting { get; set; }
		/// <summary>
		/// Only gates the header right-click menu in OnMouseClick.
		/// </summary>
		[Description("Enables the 'Arrange Columns...' menu and the column chooser dialog"),
			DefaultValue(true)]
		public bool ArrangeColumnsEnabled { get; set; }
		#endregion

		#region UI handlers
		#region grid event handlers
		/// <summary>
		/// Virtual-mode value source: each cell asks the provider for its value by row index and
		/// column name. In image columns, an int value picks that image from ColumnImageList, and
		/// any other value, or one past the last image, shows none; with 3 images the value 3 fails
		/// 3 &lt;= 2. Text columns show the format provider's output, or nothing when no format
		/// provider was given. Errors are logged with the column and row instead of escaping the
		/// event.
		/// </summary>
		private void LannoNexDataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
			try {
				object val;
				object returnVal;
				lock(asyncLock) {
					val = this.listProvider.GetValue(e.RowIndex, Columns[e.ColumnIndex].Name);
					returnVal = val;
					if (Columns[e.ColumnIndex].CellTemplate is DataGridViewImageCell) {
						if (val != null && val is int && this.columnImageList != null && (int)val <= this.columnImageList.Images.Count - 1) {
							returnVal = this.columnImageList.Images[(int)val];
						} else {
							returnVal = null;
						}
					} else if (formatProvider != null) {
						returnVal = this.formatProvider.GetFormattedValue(val);
					} else {
						returnVal = null;
					}

					e.Value = returnVal;
				}
			} catch (Exception ex) {
				StringBuilder sb = new StringBuilder("MessageListPlugin.LannoNexDataGridView_CellValueNeeded: " + ex.Message);
				sb.AppendFormat("\n\tColumn '{0}', Row {1}", this.Columns[e.ColumnIndex].Name, e.RowIndex);
				Logger.Fail(sb.ToString(), false);
			}
		}

		/// <summary>
		/// Reports the user's column moves to the provider's column list, so the dialog and later
		/// rebuilds start from the current order.
		/// </summary>
		private void LannoNexDataGridView_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e) {
			const string methodName = "LannoNexDataGridView::LannoNexDataGridView_ColumnDisplayIndexChanged";
			Logger.MethodStart(methodName);

			this.listProvider.GetCurrentColumns().ColumnOrderChanged(e.Column.Name, e.Column.DisplayIndex);

			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// Reports the new pixel width to the provider's column list under the column's name.
		/// </summary>
		private void LannoNexDataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) {
			const string methodName = "LannoNexDataGridView::LannoNexDataGridView_ColumnWidthChanged";
			Logger.MethodStart(methodName);

			this.listProvider.GetCurrentColumns().ColumnWidthChanged(e.Column.Name, e.Column.Width);

			Logger.MethodEnd(methodName);
		}
		#endregion

		#region context menu handlers
		/// <summary>
		/// Offered only when a provider is loaded and no async load is running. The dialog works on
		/// Copy() of the current and default lists, and only on OK are its columns passed to
		/// SetCurrentColumns and the grid rebuilt. The dialog is shown while asyncLock is held.
		/// Whatever the result, the help handlers are detached and the dialog is disposed.
		/// </summary>
		private void arrangeColumnsToolStripMenuItem_Click(object sender, EventArgs e) {
			const string methodName = "LannoNexDataGridView::arrangeColumnsToolStripMenuItem_Click";
			Logger.MethodStart(methodName);

			ArrangeColumnsDialog dialog = null;
			lock (asyncLock) {
				if (listProvider != null && opInfo == null) {
					try {
						dialog = new ArrangeColumnsDialog(this.listProvider.GetCurrentColumns().Copy(), this.listProvider.GetDefaultColumns().Copy());
						dialog.HelpButtonClicked += new CancelEventHandler(arrangeColumnsDialog_HelpButtonClicked);
						dialog.HelpRequested += new HelpEventHandler(arrangeColumnsDialog_HelpRequested);
						if (dialog.ShowDialog(this) == DialogResult.OK) {
							Cursor cursor = Cursor.Current;
							Cursor.Current = Cursors.WaitCursor;
							try {
								this.listProvider.SetCurrentColumns(dialog.Columns);
								SetupColumns(dialog.Columns);
								// SetupColumns set RowCount to 0, so the count has to be read
								// again here.
								this.RowCount = listProvider.GetCount();
							} finally {
								Cursor.Current = cursor;
							}
						}
					} finally {
						if (dialog != null) {
							dialog.HelpButtonClicked -= new CancelEventHandler(arrangeColumnsDialog_HelpButtonClicked);
							dialog.HelpRequested -= new HelpEventHandler(arrangeColumnsDialog_HelpRequested);
							dialog.Dispose();
						}
					}
				}
			}

			Logger.MethodEnd(methodName);
		}

		private void arrangeColumnsDialog_HelpRequested(object sender, HelpEventArgs hlpevent) {
			OnArrangeColumnsHelpRequested(new EventArgs());
		}

		private void arrangeColumnsDialog_HelpButtonClicked(object sender, CancelEventArgs e) {
			OnArrangeColumnsHelpRequested(new EventArgs());
			// Setting Cancel keeps the dialog from entering its context-help mode after help has
			// been raised.
			e.Cancel = true;
		}
		#endregion

		/// <summary>
		/// While the grid has focus, selections use the system highlight colours. Leave restores
		/// the grey that marks an inactive selection.
		/// </summary>
		private void LannoNexDataGridView_Enter(object sender, EventArgs e) {
			DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
			DefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
		}

		private void LannoNexDataGridView_Leave(object sender, EventArgs e) {
			DefaultCellStyle.SelectionBackColor = SystemColors.Control;
			DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
		}
		#endregion

		#region helper methods
		/// <summary>
		/// True between the start of an async load and its completion callback, as marked by
		/// opInfo.
		/// </summary>
		private bool LoadingList() {
			lock(asyncLock) {
				if (opInfo != null)
					return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// components owns the Arrange Columns menu strip that InitializeComponent creates.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			this.arrangeColumnsContextMenuStrip = new ContextMenuStrip(this.components);
			this.arrangeColumnsToolStripMenuItem = new ToolStripMenuItem();
			this.arrangeColumnsContextMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// arrangeColumnsContextMenuStrip
			// 
			this.arrangeColumnsContextMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.arrangeColumnsToolStripMenuItem});
			this.arrangeColumnsContextMenuStrip.Name = "arrangeColumnsContextMenuStrip";
			this.arrangeColumnsContextMenuStrip.Size = new Size(180, 26);
			// 
			// arrangeColumnsToolStripMenuItem
			// 
			this.arrangeColumnsToolStripMenuItem.Name = "arrangeColumnsToolStripMenuItem";
			this.arrangeColumnsToolStripMenuItem.Size = new Size(179, 22);
			this.arrangeColumnsToolStripMenuItem.Text = "Arrange Columns...";
			this.arrangeColumnsToolStripMenuItem.Click += new EventHandler(this.arrangeColumnsToolStripMenuItem_Click);
			// 
			// LannoNexDataGridView
			// 
			dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = SystemColors.Control;
			dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
			this.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.EnableHeadersVisualStyles = false;
			this.AllowUserToAddRows = false;
			this.VirtualMode = true;
			this.Enter += new EventHandler(this.LannoNexDataGridView_Enter);
			this.CellValueNeeded += new DataGridViewCellValueEventHandler(this.LannoNexDataGridView_CellValueNeeded);
			this.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(this.LannoNexDataGridView_ColumnDisplayIndexChanged);
			this.Leave += new EventHandler(this.LannoNexDataGridView_Leave);
			this.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.LannoNexDataGridView_ColumnWidthChanged);
			this.arrangeColumnsContextMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Shown by OnMouseClick for right-clicks in the header band; its one item opens the
		/// Arrange Columns dialog.
		/// </summary>
		private ContextMenuStrip arrangeColumnsContextMenuStrip;
		private ToolStripMenuItem arrangeColumnsToolStripMenuItem;
		#endregion
	}
}
