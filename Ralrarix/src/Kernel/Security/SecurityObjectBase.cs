using Ralrarix.Kernel.Storage;

namespace Ralrarix.Kernel.Security
{
    /// <summary>
    /// 防护对象
    /// </summary>
    public abstract class SecurityObjectBase
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 描述
        /// </summary>
        public string Description = "" ;

        /// <summary>
        /// 创建
        /// </summary>
        protected SecurityObjectBase()
        {
        }
    }

}
