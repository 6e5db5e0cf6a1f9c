/*
 * Declares CloneList<T>, a List<T> subclass whose only members are constructors that forward to
 * List<T>'s.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 克隆列表
    /// 支持对象复制克隆
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CloneList<T>:List<T>
    {
        public CloneList() : base() { }
        public CloneList(IEnumerable<T> collection) : base(collection) { }
    }
}
