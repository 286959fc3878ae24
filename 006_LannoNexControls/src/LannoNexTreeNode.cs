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
		public virtual void AddNode(LannoNexTreeNode kotn)
		{
			// Logged under the tree view name even though this is the node class.
			string MethodName = "LannoNexTreeView.AddNode";
			Logger.MethodStart(MethodName, new object[] { kotn });

			if (kotn == null)
			{
				throw new ArgumentNullException("kotn");
			}

			this.Nodes.Add(kotn);
			
			// Children are not created here; a placeholder makes the node expandable until
			// LoadChildren runs.
			if (kotn.GetChildCount() > 0)
			{
				LannoNexDummyNode node = new LannoNexDummyNode();
				kotn.Nodes.Add(node);
			}

			Logger.MethodEnd(MethodName);
		}

		public virtual void InsertNode(int index, LannoNexTreeNode kotn)
		{
			// Logs under the same name as AddNode.
			string MethodName = "LannoNexTreeView.AddNode";
			Logger.MethodStart(MethodName, new object[] { kotn });

			if (kotn == null)
			{
				throw new ArgumentNullException("kotn");
			}

			this.Nodes.Insert(index, kotn);
			
			// Same placeholder rule as AddNode, applied after insertion at the given index.
			if (kotn.GetChildCount() > 0)
			{
				LannoNexDummyNode node = new LannoNexDummyNode();
				kotn.Nodes.Add(node);
			}

			Logger.MethodEnd(MethodName);
		}

		public virtual void RemoveNode(LannoNexTreeNode kotn)
		{
			// The tree is told before the node leaves the collection, while it is still attached.
			if (this.TreeView != null && this.TreeView is LannoNexTreeView)
			{
				LannoNexTreeView tree = this.TreeView as LannoNexTreeView;
				tree.NodeRemoved(kotn);
			}

			this.Nodes.Remove(kotn);		
		}
		#endregion
	}
}
