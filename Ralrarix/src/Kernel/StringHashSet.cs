/*
 * A HashSet of strings built with the default string comparer, so membership is ordinal and
 * case-sensitive.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 字符串集合
    /// </summary>
    public class StringHashSet : HashSet<string>
    {
        public StringHashSet()
        {
        }

        /// <summary>
        /// Duplicate strings in items collapse into one entry.
        /// </summary>
        public StringHashSet(IEnumerable<string> items)
            : base(items)
        {
        }
    }
}
