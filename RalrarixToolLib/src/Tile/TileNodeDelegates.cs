namespace Ralrarix.ToolLib.Tile
{
    /// <summary>
    /// TileNode.Split 的回调：返回true时该结点不再分割，作为结果结点
    /// </summary>
    public delegate bool TileNode_IsStopSplit<T>(T node) where T : TileNode;

    /// <summary>
    /// TileNode.Split 的回调：结点的子结点创建后、访问子结点前调用
    /// </summary>
    public delegate void TileNode_OnAfterSplitSubs<T>(T node) where T : TileNode;

    /// <summary>
    /// TileNode.Split 的回调：返回true的结果结点被过滤掉
    /// </summary>
    public delegate bool TileNode_IsEmpty<T>(T node) where T : TileNode;
}
