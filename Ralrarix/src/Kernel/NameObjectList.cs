/*
 * A plain List of named objects that adds nothing beyond the INameObject class constraint.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带名称对象的列表
    /// </summary>
    public class NameObjectList<T> : List<T> where T : class, INameObject
    {
        public NameObjectList()
        {
        }
    }
}
