namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 树节点点击回调
    /// </summary>
    public delegate void RichTreeViewItemEventHandler(RichTreeViewItem item);
}
