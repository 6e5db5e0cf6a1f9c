using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology
{
    /// <summary>
    /// 拓扑对象基接口
    /// </summary>
    public interface ITopoBase : INoObject
    {
    }
}
