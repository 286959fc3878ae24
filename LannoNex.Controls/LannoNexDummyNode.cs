using System.Windows.Forms;

namespace LannoNex.Controls
{
	/// <summary>
	/// Used to mark a node as expandable when it is actually 
	/// populated on demand.
	/// </summary>
	internal class LannoNexDummyNode : TreeNode
	{
		#region Constructors
		/// <summary>
		/// Added as a placeholder child so the tree shows an expand marker before the real children
		/// are loaded.
		/// </summary>
		public LannoNexDummyNode()
		{
		}
		#endregion
	}
}
