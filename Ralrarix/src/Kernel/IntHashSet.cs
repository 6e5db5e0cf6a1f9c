/*
 * Integer set that inherits all its behaviour from HashSet<int> and adds none.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 整数集合
    /// </summary>
    public class IntHashSet : HashSet<int>
    {
        public IntHashSet()
        {
        }
    }
}
