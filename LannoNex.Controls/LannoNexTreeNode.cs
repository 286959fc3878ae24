/*
 * Abstract tree node whose subclasses supply child counts, loading, refresh and drag-and-drop
 * rules. AddNode and InsertNode attach a child and, when that child reports children, give it a
 * placeholder so it shows as expandable before anything is loaded. RemoveNode first tells an
 * owning LannoNexTreeView, then detaches the node.
 */
using System;
using System.Windows.Forms;

using LannoNex.Diagnostics;

namespace LannoNex.Controls
{
	/// <summary>
	/// Base class for tree nodes whose children are loaded on demand.
	/// </summary>
	public abstract class LannoNexTreeNode : TreeNode
	{
		#region Constructors
		protected LannoNexTreeNode()
		{ }
		
		protected LannoNexTreeNode(string text) : base(text)
		{ }

		protected LannoNexTreeNode(string text, int imageIndex, int selectedImageIndex) 
			: base(text, imageIndex, selectedImageIndex)
		{ }
		#endregion

		#region Abstract Methods
		public abstract void	Refresh();
		public abstract int		GetChildCount();
		public abstract void	LoadChildren();
		public abstract bool	AllowDrag();
		public abstract bool	AllowDrop(Object source);
		#endregion

		#region Interface Methods
		public virtual void AddNode(LannoNexTreeNode node)
		{
			string MethodName = "LannoNexTreeView.AddNode";
			Logger.MethodStart(MethodName, new object[] { node });

			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			this.Nodes.Add(node);
			
			// A count above zero adds one LannoNexDummyNode so the expand button appears before
			// LoadChildren runs; a count of zero leaves the node with no children.
			if (node.GetChildCount() > 0)
			{
				node.Nodes.Add(new LannoNexDummyNode());
			}

			Logger.MethodEnd(MethodName);
		}

		public virtual void InsertNode(int index, LannoNexTreeNode node)
		{
			string MethodName = "LannoNexTreeView.AddNode";
			Logger.MethodStart(MethodName, new object[] { node });

			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			this.Nodes.Insert(index, node);
			
			if (node.GetChildCount() > 0)
			{
				node.Nodes.Add(new LannoNexDummyNode());
			}

			Logger.MethodEnd(MethodName);
		}

		public virtual void RemoveNode(LannoNexTreeNode node)
		{
			// The owning tree is told while the node is still in this collection; a node in a
			// plain TreeView, or one not in any tree, is removed without notice.
			if (this.TreeView != null && this.TreeView is LannoNexTreeView)
			{
				LannoNexTreeView tree = this.TreeView as LannoNexTreeView;
				tree.NodeRemoved(node);
			}

			this.Nodes.Remove(node);		
		}
		#endregion
	}
}
