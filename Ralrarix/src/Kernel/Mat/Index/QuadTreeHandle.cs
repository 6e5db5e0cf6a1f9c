using System;

namespace Ralrarix.Kernel.Mat.Index
{
    /// <summary>
    /// 四叉树矢量文件序列
    /// <span>
    ///  .   LOD  |  level  |   xIndex    |   yIndex    |
    ///  8   3Bit | 5Bit    | 24Bit       | 28Bit       |
    /// </span>
    /// </summary>
    public class QuadTreeHandle
    {
        /// <summary>
        /// 获得一个64位的Handle序列
        /// </summary>
        /// <param name="level"></param>
        /// <param name="xIndex"></param>
        /// <param name="yIndex"></param>
        /// <param name="lod"></param>
        /// <returns></returns>
        public static Int64Handle FormHandle(int level, int xIndex, int yIndex, int lod = 0)
        {

            // Low word holds the low 4 bits of xIndex in bits 28–31 and yIndex in bits 0–27.
            // yIndex is limited to 28 bits and higher bits are dropped.
            uint low = (uint)(((xIndex & 0xF) << 28) | (yIndex & 0xFFFFFFF));
            uint high;
            if (lod == 0)
            {
                // With lod 0, level takes 8 bits, but GetLevel reads only 5, so levels must be
                // below 32 to round-trip.
                high = (uint)(((level & 0xFF) << 24) | ((xIndex & 0x7FFFFFFF) >> 4));
            }
            else
            {
                // Layout is lod in 3 bits, level in 5 bits, and the upper xIndex bits in 24 bits,
                // giving xIndex up to 28 bits in total.
                high = (uint)((lod & 0x07) << 29 | (level & 0x1F) << 24 | (xIndex & 0x7FFFFFFF) >> 4);
            }
            return new Int64Handle(high, low);
        }
        /// <summary>
        /// 获得等级层数
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static int GetLevel(Int64Handle handle)
        {
            return (int)(handle.High >> 24) & 0x1F;
        }

        /// <summary>
        /// 获得LOD
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static int GetLod(Int64Handle handle)
        {
            return (int)((handle.High >> 29) & 0x07);
        }

        /// <summary>
        /// 获得瓦片X索引号
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static int GetXIndex(Int64Handle handle)
        {
            // Rejoins the 24 high bits of xIndex with the 4 bits taken from the low word.
            return (((int)(handle.High) & 0xFFFFFF) << 4) | (int)((handle.Low & 0xF0000000) >> 28);
        }

        /// <summary>
        /// 获得瓦片Y索引
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static int GetYIndex(Int64Handle handle)
        {
            return (int)handle.Low & 0xFFFFFFF;
        }
    }//class QuadTreeHandle
}
