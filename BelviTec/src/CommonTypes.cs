using System.Drawing;
using FbxReadNet;
namespace BelviTec
{
    /// <summary>
    /// 场景节点类型
    /// </summary>
    enum BimSceneNodeType
    {
        /// <summary>
        /// Explicit values keep each node type's integer fixed regardless of declaration order.
        /// </summary>
        eUnknown = 0,
        eNull = 1,
        eMarker = 2,
        eSkeleton = 3,
        eMesh = 4,
    }
    /// <summary>
    /// 颜色条件
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    delegate bool DelegateColorCondition(Color color);
    /// <summary>
    /// 读取节点时的回调
    /// </summary>
    /// <param name="fatherNode"></param>
    /// <param name="fbxNode"></param>
    /// <returns></returns>
    delegate BimSceneNode DelegateOnReadNode(BimSceneNode fatherNode, FbxNode fbxNode);
    /// <summary>
    /// 编号提供者
    /// </summary>
    interface INoProvider
    {
        /// <summary>
        /// 下一个编号
        /// </summary>
        /// <returns></returns>
        int NextNo();
    }
    /// <summary>
    /// 纹理包类型
    /// </summary>
    enum TexturePackageType
    {
        /// <summary>
        /// Wrap = 0 is the value of an unset field. The image kinds use 10 upward.
        /// </summary>
        Wrap = 0,
        Color = 10,
        Jpg = 11,
        Png = 12,
    }
    /// <summary>
    /// 窗口灯光类型
    /// </summary>
    enum WinLightType
    {
        /// <summary>
        /// Null = 0 is the value of an unset WinLightType field.
        /// </summary>
        Null = 0,
        Dark = 1,
        Blue = 2,
    }
}
