/*
 * Sorts INoObject items in ascending order of their No number.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 按编号从小到大排序的比较器
    /// </summary>
    public class INoObjectComparer : IComparer<INoObject>
    {
        public INoObjectComparer()
        {
        }

        public int Compare(INoObject x, INoObject y)
        {
            // Both arguments must be non-null, and equal numbers compare as 0.
            return x.No.CompareTo(y.No);
        }
    }
}
