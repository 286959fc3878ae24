#pragma warning disable 1591

namespace LannoNex.Controls
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Data;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using LannoNex.Diagnostics;

    public partial class LannoNexTreeView : TreeView
    {
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, int lParam);

        /// <summary>
        /// This is the number of milliseconds the pointer must rest on one node during a drag
        /// before that node expands. 1250 means a hover of 1.25 seconds.
        /// </summary>
        private const int AUTO_EXPAND_INTERVAL = 1250;
        /// <summary>
        /// This is the scroll message sent to the control's own handle. A wParam of 1 scrolls one
        /// line down and 0 scrolls one line up.
        /// </summary>
        private const int WM_VSCROLL = 0x115;

        /// <summary>
        /// The amount of time to wait before allowing auto scroll during a drag.
        /// </summary>
        private const int AUTO_SCROLL_DELAY = 250;

        /// <summary>
        /// Used to determine if the treeview can drag nodes.
        /// </summary>
        private bool dragSource = false;

        /// <summary>
        /// The context menu has been displayed for a node, while thats true this variable is set to the displayed node.
        /// </summary>
        private LannoNexTreeNode contextNode = null;

        /// <summary>
        /// The last node that was hovered over.
        /// </summary>
        private TreeNode lastHoverNode;
        /// <summary>
        /// This holds the selection from before the drag entered. OnDragLeave puts it back, because
        /// OnDragOver moves SelectedNode to follow the pointer.
        /// </summary>
        private TreeNode lastSelectedNode;
        /// <summary>
        /// Used to determine if items that are dropped are from this tree view.
        /// </summary>
        private bool dragging = false;

        /// <summary>
        /// This timer is used to expand a node that the mouse is currently over.
        /// </summary>
        private Timer autoExpandTimer = new Timer();

        /// <summary>
        /// Hold the timer that is used to automatically scroll the treeview.
        /// </summary>
        private Timer autoScrollDelayTimer = new Timer();

        /// <summary>
        /// Will be true if the tree view can automatically scroll during a drag.
        /// </summary>
        private bool autoScrollEnabled = false;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LannoNexTreeView()
        {
            // The timers are configured only after the designer setup has run. They are WinForms
            // timers, so their Tick handlers run on the UI thread alongside the drag handlers that
            // enable and disable them.
            InitializeComponent();
            this.autoExpandTimer.Interval = AUTO_EXPAND_INTERVAL;
            this.autoExpandTimer.Tick += new EventHandler(autoExpandTimer_Tick);
            this.autoScrollDelayTimer.Interval = AUTO_SCROLL_DELAY;
            this.autoScrollDelayTimer.Tick += new EventHandler(autoScrollDelayTimer_Tick);
        }

        /// <summary>
        /// This method adds a node to the treeview at the currently selected node.
        /// </summary>
        /// <param name="node">The node to be added.</param>
        /// <param name="parent">The parent node.</param>
        public void AddNode(LannoNexTreeNode node, LannoNexTreeNode parent)
        {
            const string methodName = "LannoNexTreeView.AddNode";
            Logger.MethodStart(methodName, node, parent);
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Failures while attaching the node are reported through ExceptionOccurred instead of
            // being thrown. Only a null node escapes this method as an exception.
            try
            {
                if (parent != null)
                {
                    parent.AddNode(node);
                }
                else
                {
                    this.Nodes.Add(node);
                }

                // if the node can have children then add a dummy node to satisfy the expand requirement
                if (node.GetChildCount() > 0)
                {
                    // The placeholder makes the node show an expand button before any real
                    // children exist. LoadChildNodes treats a lone placeholder as the sign that
                    // children are still to be loaded.
                    node.Nodes.Add(new LannoNexDummyNode());
                }
            }
            catch (Exception ex)
            {
                ExceptionOccurredEventArgs args = new ExceptionOccurredEventArgs(ex, node, TreeViewOperation.AddingNode);
                this.OnExceptionOccurred(args);
            }

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// This method is called when a node is removed from the tree. This keeps any node references from being held that are no longer in the tree.
        /// </summary>
        /// <param name="node">The node to remove.</param>
        public void NodeRemoved(LannoNexTreeNode node)
        {
            const string methodName = "LannoNexTreeView.NodeRemoved";
            Logger.MethodStart(methodName, node);

            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }

            // Remove the references to this node
            if (this.contextNode == node)
            {
                this.contextNode = null;
            }

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Overridden to provide drag and drop support.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            const string methodName = "LannoNexTreeView.OnItemDrag";
            Logger.MethodStart(methodName, e);
            // Dragging starts only when DragSource is set, the item is a LannoNexTreeNode and the
            // node itself allows it. In every other case the drag is ignored.
            if (this.dragSource)
            {
                LannoNexTreeNode node = e.Item as LannoNexTreeNode;
                if (node != null)
                {
                    if (node.AllowDrag())
                    {
                        // This flag keeps OnAfterSelect quiet while OnDragOver changes the
                        // selection to follow the pointer.
                        this.dragging = true;
                        DataObject obj = new DataObject();
                        // The node is stored under the "System.Object" format name, which is the
                        // same name OnDragOver and OnDragDrop ask for. Data that lacks this format
                        // is never accepted on drop.
                        obj.SetData("System.Object", false, node);
                        // DoDragDrop blocks until the drop finishes or is cancelled. That is why
                        // the flag can be cleared right after it returns.
                        DoDragDrop(obj, DragDropEffects.Copy);
                        this.Focus();
                        this.dragging = false;
                    }
                }
            }
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// DragEnter, store the selected node
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragEnter(DragEventArgs e)
        {
            const string methodName = "LannoNexTreeView.OnDragEnter";
            Logger.MethodStart(methodName, e);

            // This is set again here because a drag can come from another control, where
            // OnItemDrag never ran on this tree.
            this.dragging = true;
            // need to activate the control to take focus from the source, otherwise hotkeys can get captured (control focus in debug mode...)
            this.Focus();

            e.Effect = DragDropEffects.Copy;            
            base.OnDragEnter(e);
            // The selection has to be captured before any DragOver changes it. Otherwise
            // OnDragLeave would restore a node that was only hovered over.
            this.lastSelectedNode = this.SelectedNode;
            // Auto scroll stays blocked until the delay timer fires, which is 250 ms after the
            // drag enters. This stops the list from jumping as soon as the pointer crosses the
            // edge.
            this.autoScrollEnabled = false;
            this.autoScrollDelayTimer.Enabled = true;
            Logger.MethodEnd(methodName);
        }
        
        /// <summary>
        /// DragOver, choose highlight proper TreeNode
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragOver(DragEventArgs e)
        {
            const string methodName = "LannoNexTreeView.OnDragOver";
            Logger.MethodStart(methodName, e);
            // The effect defaults to None. Only a node that accepts the data turns it into Copy.
            e.Effect = DragDropEffects.None;
            
            Point p = PointToClient(new Point(e.X, e.Y));
            if (e.Data.GetDataPresent("System.Object", false))
            {
                // This is a hard cast, so every node under the pointer is expected to be a
                // LannoNexTreeNode.
                LannoNexTreeNode node = (LannoNexTreeNode)GetNodeAt(p);
                Object data = e.Data.GetData(System.Type.GetType("System.Object"));

                if ((node != null) && (data != null))
                {
                    // check to see if dropping to this node is allowed
                    if (node.AllowDrop(data))
                    {
                        e.Effect = DragDropEffects.Copy;
                    }

                    // check to see if we moved to a new node
                    if (node.Equals(this.lastHoverNode) == false)
                    {
                        // Stopping and then starting the timer restarts the full 1250 ms countdown
                        // for the new node.
                        this.autoExpandTimer.Enabled = false;
                        this.lastHoverNode = node;
                        this.SelectedNode = node;

                        ItemDraggingEventArgs args = new ItemDraggingEventArgs(data, node);
                        this.OnItemDragging(args);

                        this.autoExpandTimer.Enabled = true;
                    }
                }
            }

            // scroll the tree if needed, but only if dragging to the bottom of the tree
            if (this.autoScrollEnabled)
            {
                // Scrolling down starts when the pointer is within 15 pixels of the bottom of the
                // client area. The check repeats on every DragOver, so holding the pointer there
                // keeps scrolling.
                if ((p.Y + 15) > this.ClientSize.Height)
                {
                    SendMessage(this.Handle, WM_VSCROLL, (IntPtr)1, 0);
                }
                else if (p.Y < 15)
                {
                    SendMessage(this.Handle, WM_VSCROLL, (IntPtr)0, 0);
                }
            }
            
            base.OnDragOver(e);
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// This event handler is used to expand a treenode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void autoExpandTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so each hover expands its node only once.
            this.autoExpandTimer.Enabled = false;
            if (this.lastHoverNode != null)
            {
                // Expand raises OnBeforeExpand, and that is where the children of this node are
                // loaded on demand.
                this.lastHoverNode.Expand();
            }
        }

        /// <summary>
        /// Used to block auto scroll until a certain amount of time has passed when dragging.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void autoScrollDelayTimer_Tick(object sender, EventArgs e)
        {
            this.autoScrollDelayTimer.Enabled = false;
            this.autoScrollEnabled = true;
        }

        /// <summary>
        /// Called when the drag drop operation has left the tree.
        /// </summary>
        /// <param name="e"></param> 
        protected override void OnDragLeave(EventArgs e) 
        { 
            const string methodName = "LannoNexTreeView.OnDragLeave";
            Logger.MethodStart(methodName, e);
            // All drag timers and state are reset so that a later drag starts again with the full
            // delays.
            this.autoExpandTimer.Enabled = false;
            this.autoScrollDelayTimer.Enabled = false;
            this.autoScrollEnabled = false;

            if (this.lastHoverNode != null)
            {
                this.lastHoverNode = null;
            }

            // The selection from before the drag is restored, because leaving the tree cancels any
            // hover selection.
            this.SelectedNode = this.lastSelectedNode;
            base.OnDragLeave(e);
            this.dragging = false;
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// OnAfterSelect, select current TreeNode if not dropping item
        /// </summary>
        /// <param name="e"></param>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            // Selection events are held back during a drag, so listeners see only the node that is
            // finally chosen and not every node passed on the way.
            if (this.dragging == false)
            {
                base.OnAfterSelect(e);
            }
        }

        /// <summary>
        /// Clears the dragging flag when a drag operation is cancelled.
        /// </summary>
        /// <param name="qcdevent"></param>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag(qcdevent);
            // A cancelled drag never reaches OnDragDrop, so the flag is cleared here instead.
            if (qcdevent.Action == DragAction.Cancel)
            {
                this.dragging = false;
            }
        }

        /// <summary>
        /// OnDragDrop, fill in actions to finish Drag Event. Calls ItemDropped
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragDrop(DragEventArgs e)
        {
            const string methodName = "LannoNexTreeView.OnDragDrop";
            Logger.MethodStart(methodName, e);
            this.autoExpandTimer.Enabled = false;

            Point p = PointToClient(new Point(e.X, e.Y));
            LannoNexTreeNode node = (LannoNexTreeNode)GetNodeAt(p);

            // The data is read without checking for the format first. GetData gives null when the
            // format is absent.
            Object data = e.Data.GetData(System.Type.GetType("System.Object"));

            // ItemDropped is raised only for a node that accepts the data. Any other drop is
            // ignored without notice.
            if (node != null && node.AllowDrop(data))
            {
                ItemDroppedEventArgs args = new ItemDroppedEventArgs(data, node, e.Effect); 
                this.OnItemDropped(args);
            }

            if (this.lastHoverNode != null)
            {
                this.lastHoverNode = null;
            }

            // The selection is not restored here, so after a drop the target node stays selected.
            this.dragging = false;
            // OnAfterSelect was held back while the drag moved the selection, so listeners are
            // told of the node that is now selected.
            if (this.SelectedNode != this.lastSelectedNode)
            {
                this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode, TreeViewAction.ByMouse));
            }
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Overridden to show the context menu when a node is right clicked.
        /// </summary>
        /// <param name="e">The mouse event args.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            const string methodName = "LannoNexTreeView.OnMouseClick";
            Logger.MethodStart(methodName, e);
            // The base handler runs first, so any MouseClick subscribers see the click before the
            // context menu is requested.
            base.OnMouseClick(e);

            //if the right button was clicked we need to check for a context menu.
            //We also need to ensure that the right button was clicked and not the left.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Point p = new Point(e.X, e.Y);
                this.RunContextMenu(this.GetNodeAt(p));
            }
            else
            {
                // Any other button clears the context node, so ContextNode refers only to the most
                // recent right click.
                this.contextNode = null;
            }

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Overridden to show the context menu when the apps key (between alt and ctrl) is pressed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            //if the apps key was pressed run the context menu
            if (e.KeyCode == System.Windows.Forms.Keys.Apps)
            {
                // From the keyboard, the menu is raised for the selected node, because there is no
                // pointer position to hit-test.
                this.RunContextMenu(this.SelectedNode);
            }
            base.OnKeyUp(e);
        }

        /// <summary>
        /// This method first retrieves the context menu if there is one and if there is one then it will
        /// display it under the mouse (calc point from the mouse event) or at the location of the selected
        /// node if the Apps key (between alt and ctrl) was pressed.
        /// </summary>
        private void RunContextMenu(TreeNode clickNode)
        {
            //if the node is null there is no node to show the context menu for
            if (clickNode != null)
            {
                //cast the treenode into a LannoNexTreeNode if it is one.  If it isn't one the cast will result in null.
                this.contextNode = clickNode as LannoNexTreeNode;
               
                //Get the context menu if there is one.
                TreeViewContextMenuNeededEventArgs args = new TreeViewContextMenuNeededEventArgs(clickNode);
                // Handlers of ContextMenuNeeded are expected to set ContextMenuStrip on the node.
                // Without that, nothing is shown and the context node is cleared.
                this.OnContextMenuNeeded(args);

                //if there is a context menu in the event args use it.
                if (args.Node.ContextMenuStrip != null)
                {
                    //attach handlers to it and display it
                    args.Node.ContextMenuStrip.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(ContextMenuStrip_Closed);
                    // A Click handler is attached to each item here. They are all removed once the
                    // menu closes or an item is clicked, so repeated menus do not stack handlers.
                    foreach (ToolStripItem tsi in args.Node.ContextMenuStrip.Items)
                    {
                        tsi.Click += new System.EventHandler(tsi_Click);
                    }
                    // The menu is shown through the ContextMenuStrip that was set on the node.
                    clickNode.EnsureVisible();
                }
                else
                {
                    //no context menu was found so clear the context node
                    this.contextNode = null;
                }
            }
        }

        /// <summary>
        /// This event handler is attached when a context menu is displayed, its called when the user closes the menu but doesn't 
        /// actually click on an item to remove the event handlers that were attached earlier.
        /// </summary>
        /// <param name="sender">The context menu being closed.</param>
        /// <param name="e">The event args.</param>
        private void ContextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            const string methodName = "LannoNexTreeView.ContextMenuStrip_Closed";
            Logger.MethodStart(methodName, sender, e);

            //If the close reason is an item click the event is handled by tsi_Click.  If its another reason the item doesn't
            //need to be notified of the action and we just close out and remove the handlers.
            if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
            {
                // When the menu closes because an item was clicked, tsi_Click does the cleanup.
                // This branch covers every other way the menu can close.
                ContextMenuStrip cms = sender as ContextMenuStrip;
                
                //remove the event handlers since the menu has been closed.
                this.RemoveEventHandlers(cms);

                //remove the context menu strip
                if (this.contextNode != null)
                {
                    // The strip is taken off the node, so the next right click asks
                    // ContextMenuNeeded for a new menu.
                    this.contextNode.ContextMenuStrip = null;
                    this.contextNode = null;
                }
            }

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// This is the event handler for a toolstripitem click event.  We attach it when we assign the context menu strip 
        /// and remove it when we unassign it.
        /// </summary>
        /// <param name="sender">Determines the item that was clicked.</param>
        /// <param name="e">The event args...nothing of importance is in here.</param>
        private void tsi_Click(object sender, EventArgs e)
        {
            const string methodName = "LannoNexTreeView.tsi_Click";
            Logger.MethodStart(methodName, sender, e);

            ToolStripItem tsi = sender as ToolStripItem;

            //if the sender isn't null then we can raise the context item click event and remove the event handlers
            if (tsi != null)
            {
                //Notify anyone listening about the context menu item click event
                TreeViewContextItemClickedEventArgs args = new TreeViewContextItemClickedEventArgs(this.contextNode, tsi);
                // contextNode is still set at this point, so listeners can read ContextNode while
                // they handle the click.
                this.OnContextItemClicked(args);
            }

            //remove the event handlers from the context menu
            ContextMenuStrip cms = tsi.Owner as ContextMenuStrip;
            this.RemoveEventHandlers(cms);

            //remove the context menu
            if (this.contextNode != null)
            {
                this.contextNode.ContextMenuStrip = null;
                this.contextNode = null;
            }

            Logger.MethodEnd(methodName);
        }
        
        /// <summary>
        /// This method removes the event handlers from a context menu.
        /// </summary>
        /// <param name="menu">The context menu that will have all event handlers removed.</param>
        private void RemoveEventHandlers(ContextMenuStrip menu)
        {
            if (menu != null)
            {
                //remove event handlers on the context menu
                menu.Closed -= new System.Windows.Forms.ToolStripDropDownClosedEventHandler(ContextMenuStrip_Closed);
                //remove the old event handlers for the context item clicks
                foreach (ToolStripItem tsi in menu.Items)
                {
                    // Removing a handler that is not attached has no effect. This makes removal
                    // safe even if it runs twice for the same menu.
                    tsi.Click -= new System.EventHandler(tsi_Click);
                }
            }
        }

        /// <summary>
        /// This method loads all the child nodes for the specified node.
        /// </summary>
        /// <param name="nodeToExpand">The node to load the chlidren for.</param>
        /// <param name="treeView">The treeview that contains the node.</param>
        public static void LoadChildNodes(LannoNexTreeNode nodeToExpand, LannoNexTreeView treeView)
        {
            try
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                //check to see if we actually need to load the children if there is more then one child then we've been here once already
                bool loadChild = false;
                // Children are loaded only when the only child is the placeholder. A node that
                // already has real children, or none at all, is left as it is, so expanding the
                // node again does not reload it.
                if (nodeToExpand.Nodes.Count == 1 && nodeToExpand.Nodes[0] is LannoNexDummyNode)
                {
                    loadChild = true;
                }

                if (loadChild)
                {
                    //remove the dummy node since we're going to load the children
                    nodeToExpand.Nodes.Clear();

                    try
                    {
                        // If LoadChildren fails, the placeholder is already gone. The node is then
                        // left with whatever children were added before the failure, and it is not
                        // retried.
                        nodeToExpand.LoadChildren();
                    }
                    catch (Exception ex)
                    {
                        ExceptionOccurredEventArgs args = new ExceptionOccurredEventArgs(ex, nodeToExpand, TreeViewOperation.LoadingChildren);
                        treeView.OnExceptionOccurred(args);
                    }
                }
            }
            finally
            {
                // The wait cursor is reset to the default even when loading throws.
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Called when a node is about to be expanded.  This node actually checks to see if the nodes 
        /// childen have been loaded and if not it loads them.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            const string methodName = "LannoNexTreeView.OnBeforeExpand";
            Logger.MethodStart(methodName, e);

            // The base handler runs before loading, so BeforeExpand subscribers see the node while
            // it still holds only the placeholder.
            base.OnBeforeExpand(e);

            // This is a hard cast, so every node that can expand must be a LannoNexTreeNode.
            LoadChildNodes((LannoNexTreeNode)e.Node, this);
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Overridden to swallow the left button double-click message.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The message is not passed to the base control, so double-clicking does not toggle
            // the node.
            if (m.Msg == 0x203)
            {
                m.Result = System.IntPtr.Zero;
            }
            else
                base.WndProc(ref m);
        }

        /// <summary>
        /// This method raises the ContextMenuNeeded event.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected virtual void OnContextMenuNeeded(TreeViewContextMenuNeededEventArgs e)
        {
            // Each OnX method raises its event only when at least one handler is attached.
            if (this.ContextMenuNeeded != null)
            {
                this.ContextMenuNeeded(this, e);
            }
        }

        /// <summary>
        /// This method raises the ContextItemClicked event.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected virtual void OnContextItemClicked(TreeViewContextItemClickedEventArgs e)
        {
            if (this.ContextItemClicked != null)
            {
                this.ContextItemClicked(this, e);
            }
        }

        /// <summary>
        /// This method raises the BeginDrag event.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected virtual void OnBeginDrag(TreeViewBeginDragEventArgs e)
        {
            if (this.BeginDrag != null)
            {
                this.BeginDrag(this, e);
            }
        }

        /// <summary>
        /// This event raises the ItemDragging event.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected virtual void OnItemDragging(ItemDraggingEventArgs e)
        {
            if (this.ItemDragging != null)
            {
                this.ItemDragging(this, e);
            }
        }

        /// <summary>
        /// This method raises the ItemDropped event.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected virtual void OnItemDropped(ItemDroppedEventArgs e)
        {
            if (this.ItemDropped != null)
            {
                this.ItemDropped(this, e);
            }
        }

        /// <summary>
        /// This method raises the ExceptionOccurred event.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected virtual void OnExceptionOccurred(ExceptionOccurredEventArgs e)
        {
            if (this.ExceptionOccurred != null)
            {
                this.ExceptionOccurred(this, e);
            }
        }
    }
}

#pragma warning restore 1591
