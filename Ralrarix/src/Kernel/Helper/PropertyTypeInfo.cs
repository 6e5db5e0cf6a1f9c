using System;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 动态创建对象时的属性定义
    /// </summary>
    public class PropertyTypeInfo
    {
        /// <summary>
        /// 属性名
        /// </summary>
        public string Name;
        /// <summary>
        /// 属性类型
        /// </summary>
        public Type Type;
    }
}
