using System;
using System.Windows.Forms;

namespace LannoNex.Controls {
    /// <summary>
    /// Use this class to implement context sensitive pop-up menu behavior.
    /// </summary>
    public class TreeViewContextMenuNeededEventArgs : EventArgs {

        private TreeNode treeNode;

        /// <summary>
        /// The node is required at construction, but the Node setter below accepts null, so a
        /// handler can still clear or replace it.
        /// </summary>
        public TreeViewContextMenuNeededEventArgs(TreeNode tn) {
            if (tn == null) {
                throw new ArgumentNullException("TreeNode tn");
            }
            treeNode = tn;
        }

        /// <summary>
        /// This property is writable so a handler can redirect the menu to a different node than
        /// the one clicked.
        /// </summary>
        public TreeNode Node {
            get {
                return treeNode;
            }
            set {
                treeNode = value;
            }
        }
    }

    /// <summary>
    /// Use this class to implement behavior when menu items are chosen.
    /// </summary>
    public class TreeViewContextItemClickedEventArgs : EventArgs {

        private TreeNode treeNode;

        private ToolStripItem menuItem;

        /// <summary>
        /// Neither argument is checked, so handlers must allow a null node or menu item.
        /// </summary>
        public TreeViewContextItemClickedEventArgs(TreeNode tn, ToolStripItem mi) {
            treeNode = tn;
            menuItem = mi;
        }

        public TreeNode Node {
            get {
                return treeNode;
            }
        }

        public ToolStripItem MenuItem {
            get {
                return menuItem;
            }
        }
    }

    /// <summary>
    /// Provide Drag-Drop items to your client app.
    /// </summary>
    public class TreeViewBeginDragEventArgs : EventArgs {
        private LannoNexTreeNode sourceNode;

        /// <summary>
        /// The drag source must exist; a drag with no node throws here rather than reaching a
        /// handler.
        /// </summary>
        public TreeViewBeginDragEventArgs(LannoNexTreeNode node) {
            if (node == null) {
                throw new ArgumentNullException();
            }
            sourceNode = node;
        }

        public LannoNexTreeNode SourceNode {
            get {
                return sourceNode;
            }
        }
    }

    /// <summary>
    /// Provide drag-dropping support to your client.
    /// </summary>
    public class ItemDraggingEventArgs : EventArgs {
        private object sourceData;
        private LannoNexTreeNode destinationNode;

        /// <summary>
        /// sourceData is the object / structure that has been selected
        /// targetTreeNode is the destination.
        /// </summary>
        public ItemDraggingEventArgs(object sourceData, LannoNexTreeNode targetTreeNode) {
            if (sourceData == null) {
                throw new ArgumentNullException("sourceData");
            }
            if (targetTreeNode == null) {
                throw new ArgumentNullException("targetTreeNode");
            }
            this.sourceData = sourceData;
            this.destinationNode = targetTreeNode;
        }

        public object SourceData {
            get {
                return sourceData;
            }
        }

        public LannoNexTreeNode DestinationNode {
            get {
                return destinationNode;
            }
        }

    }

    /// <summary>
    /// Provide drag-dropping support to your client.
    /// </summary>
    public class ItemDroppedEventArgs : EventArgs {

        private object sourceData;
        private LannoNexTreeNode targetNode;
        private DragDropEffects operation;

        /// <summary>
        /// sourceData is the object / structure that has been selected
        /// tnTarget is the destination.
        /// </summary>
        public ItemDroppedEventArgs(object sourceData, LannoNexTreeNode tnTarget, DragDropEffects op) {
            this.sourceData = sourceData;
            targetNode = tnTarget;
            operation = op;
        }

        public object SourceData {
            get {
                return sourceData;
            }
        }

        public LannoNexTreeNode TargetNode {
            get {
                return targetNode;
            }
        }

        public DragDropEffects Operation {
            get {
                return operation;
            }
        }
    }

    /// <summary>
    /// Provides an event handler for various exceptions that might occur at run time.
    /// </summary>
    public class ExceptionOccurredEventArgs : EventArgs {

        private Exception ex;
        private LannoNexTreeNode node;
        private TreeViewOperation operation;


        /// <summary>
        /// Creates a message to the user of what the exception is.
        /// </summary>
        /// <remarks>
        /// ex is an exception object that tells us what the root cause of the exception is.
        /// </remarks>
        /// <exception cref="System.ArgumentNullException">Must provide an exception object.</exception>
        public ExceptionOccurredEventArgs(Exception ex, LannoNexTreeNode node, TreeViewOperation op) {
            if (ex == null) {
                throw new ArgumentNullException("Exception ex");
            }
            this.ex = ex;
            this.node = node;
            operation = op;
        }

        public Exception Ex {
            get {
                return ex;
            }
        }

        public LannoNexTreeNode Node {
            get {
                return node;
            }
        }

        public TreeViewOperation Operation {
            get {
                return operation;
            }
        }


    }

}
