using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 具有三维包围盒的对象(网格、网格引用等)，供 BoundsHelper 统一计算范围
    /// </summary>
    public interface IBounds
    {
        Box Bounds { get; }
    }
}
