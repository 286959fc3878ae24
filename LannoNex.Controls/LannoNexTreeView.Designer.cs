#pragma warning disable 1591

namespace LannoNex.Controls
{
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;

    public partial class LannoNexTreeView : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This event is raised when the tree view needs to display a context menu.
        /// </summary>
        [Description("Event raised when the tree view needs to display a context menu for a node.")]
        [Browsable(true)]
        public event EventHandler<TreeViewContextMenuNeededEventArgs> ContextMenuNeeded;

        /// <summary>
        /// This event is raised when an item in a context menu has been clicked.
        /// </summary>
        [Browsable(true)]
        [Description("Event raised when an item on a context menu is clicked.")]
        public event EventHandler<TreeViewContextItemClickedEventArgs> ContextItemClicked;

        /// <summary>
        /// This event is raised when a node is about to be dragged.
        /// </summary>
        [Browsable(true)]
        [Description("Event raised when the user begins to drag a node.")]
        public event EventHandler<TreeViewBeginDragEventArgs> BeginDrag;

        /// <summary>
        /// This event is raised when an item is dragged over a node in the tree. This can be used to determine if dragging is allowed.
        /// </summary>
        [Description("Event raised when the user draggs an item over a node.")]
        [Browsable(true)]
        public event EventHandler<ItemDraggingEventArgs> ItemDragging;

        /// <summary>
        /// This event is raised when an item is dropped onto a node in the tree.
        /// </summary>
        [Browsable(true)]
        [Description("Event raised when an item is dropped onto the treeview.")]
        public event EventHandler<ItemDroppedEventArgs> ItemDropped;

        /// <summary>
        /// This event is raised when an exceptions occurs when adding a node to the tree.
        /// </summary>
        [Description("Event raised when an exception occurs during a treeview operation.")]
        [Browsable(true)]
        public event EventHandler<ExceptionOccurredEventArgs> ExceptionOccurred;

        /// <summary>
        /// Determines if nodes can be dragged.
        /// </summary>
        [Browsable(true)]
        [Description("Determines if nodes if the tree view are draggable.")]
        public bool DragSource
        {
            get
            {
                return this.dragSource;
            }
            set
            {
                this.dragSource = value;
            }
        }

        /// <summary>
        /// This property will return the LannoNexTreeNode that a context menu was displayed for.  If you need access to 
        /// the node to determine which context menu has been clicked or to add menu items you may use this property.
        /// </summary>
        public LannoNexTreeNode ContextNode
        {
            get
            {
                return this.contextNode;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}

#pragma warning restore 1591
