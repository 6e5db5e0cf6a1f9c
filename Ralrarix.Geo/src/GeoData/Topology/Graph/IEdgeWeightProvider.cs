namespace Ralrarix.GeoData.Topology.Graph
{
    /// <summary>
    /// 图的边权重接口
    /// </summary>
    public interface IEdgeWeightProvider
    {
        /// <summary>
        /// 返回节点+边(无向)的总权重
        /// </summary>
        /// <param name="begin">起始节点号</param>
        /// <param name="end">终止节点号</param>
        /// <returns>距离权重</returns>
        double CalcCost(int begin, int end);
    }
}
