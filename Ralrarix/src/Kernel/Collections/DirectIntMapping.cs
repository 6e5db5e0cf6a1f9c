/*
 * Fills an array of maxCount+1 slots with -1, then stores each in-range number at its own index,
 * so membership is one array read.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel.Collections
{
    /// <summary>
    /// 快速的整数直接映射表
    /// </summary>
    public class DirectIntMapping
    {
        public readonly int[] NosMapping;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="maxCount"></param>
        /// <param name="nos"></param>
        public DirectIntMapping(int maxCount, IEnumerable<int> nos)
        {
            NosMapping = new int[maxCount + 1];
            for (int i = 0; i < NosMapping.Length; i++)
            {
                NosMapping[i] = -1;
            }
            foreach (int no in nos)
            {
                // Numbers out of range are skipped; e.g. maxCount 3 and nos {1, 5} give [-1, 1,
                // -1, -1].
                if (no >= 0 && no <= maxCount)
                {
                    NosMapping[no] = no;
                }
            }
        }


    }
}
