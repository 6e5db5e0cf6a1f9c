using System.Windows;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// 包含图幅信息的空间数据索引
    /// </summary>
    public interface IBlockSpatialIndex
    {
        /// <summary>
        /// 枚举索引中所有块序号
        /// </summary>
        /// <returns></returns>
        int[] EnumBlocks();

        /// <summary>
        /// 获取块的边界
        /// </summary>
        /// <param name="blockID"></param>
        /// <returns></returns>
        Rect GetBlockRange(int blockID);

        /// <summary>
        /// 枚举某个块中所有的空间对象No
        /// </summary>
        /// <param name="blockID"></param>
        /// <returns></returns>
        int[] EnumItemsInBlock(int blockID);

        /// <summary>
        /// 查询空间对象对应的块序号
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        int GetItemBlockNo(int itemID);

        /// <summary>
        /// 搜索范围内的图框
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        int[] SearchBlocks(Rect range);
    }
}
