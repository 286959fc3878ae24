namespace LannoNex.Controls
{
    /// <summary>
    /// What the tree was doing when ExceptionOccurred was raised.
    /// </summary>
    public enum TreeViewOperation
    {
        AddingNode,
        LoadingChildren
    }
}
