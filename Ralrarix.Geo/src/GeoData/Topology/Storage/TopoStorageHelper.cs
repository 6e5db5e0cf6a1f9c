/*
 * Typed wrappers around CreateFromClone: each helper clones a topology line or node and casts the
 * result back to the caller's type. The TNode/TLine pair only constrains the call. The cast throws
 * InvalidCastException when the clone is not of the requested type.
 */
namespace Ralrarix.GeoData.Topology.Storage
{
    /// <summary>
    /// 拓扑存储辅助：复制节点和线段
    /// </summary>
    public static class TopoStorageHelper
    {
        /// <summary>
        /// 复制线段
        /// </summary>
        public static TLine CloneLine<TNode, TLine>(TLine line)
            where TNode : class, ITopoNode, new()
            where TLine : class, ITopoLine, new()
        {
            return (TLine)line.CreateFromClone();
        }

        /// <summary>
        /// 复制节点
        /// </summary>
        public static TNode CloneNode<TNode, TLine>(TNode node)
            where TNode : class, ITopoNode, new()
            where TLine : class, ITopoLine, new()
        {
            return (TNode)node.CreateFromClone();
        }
    }
}
