using System;
using System.Linq;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// Packs two 32-bit ids into one Int64Handle key. The non-directed form orders the ids, so both
    /// argument orders give the same key.
    /// </summary>
    public class IdPairHelper
    {
        #region 方法

        /// <summary>
        /// 将一对Id组合成一个有向Id对
        /// </summary>
        /// <param name="id1">ID1</param>
        /// <param name="id2">ID2</param>
        /// <returns>ID对</returns>
        public static Int64Handle FormDirectedIdPair(UInt32 id1, UInt32 id2)
        {
            // Argument order is kept, so (7, 3) and (3, 7) are distinct keys.
            return new Int64Handle(id1, id2);
        }

        /// <summary>
        /// 将一对Id组合成一个无向Id对
        /// </summary>
        /// <param name="id1">ID1</param>
        /// <param name="id2">ID2</param>
        /// <returns>ID对</returns>
        public static Int64Handle FormNonDirectedIdPair(UInt32 id1, UInt32 id2)
        {
            // Ordering by min and max makes (7, 3) and (3, 7) produce the same pair, with 3 stored
            // as the low id.
            var low = Math.Min(id1, id2);
            var high = Math.Max(id1, id2);
            return new Int64Handle(low, high);
        }

        /// <summary>
        /// 获取ID对中的高位ID
        /// </summary>
        /// <param name="idPair">ID对</param>
        /// <returns>高位ID</returns>
        public static UInt32 GetIdHigh(Int64Handle idPair)
        {
            return idPair.High;
        }

        /// <summary>
        /// 获取ID对中的低位ID
        /// </summary>
        /// <param name="idPair">ID对</param>
        /// <returns>低位ID</returns>
        public static UInt32 GetIdLow(Int64Handle idPair)
        {
            return idPair.Low;
        }
        #endregion
    }
}
