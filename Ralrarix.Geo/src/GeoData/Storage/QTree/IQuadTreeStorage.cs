namespace Ralrarix.GeoData.Storage.QTree
{
    /// <summary>
    /// 四叉树节点存储：按层号和行列号读节点数据
    /// </summary>
    public interface IQuadTreeStorage
    {
        /// <summary>
        /// 读节点数据，没有时返回null
        /// </summary>
        byte[] ReadNode(int level, int x, int y);
    }
}
