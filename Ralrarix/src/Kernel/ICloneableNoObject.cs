namespace Ralrarix.Kernel
{
    /// <summary>
    /// 可克隆的带编号对象
    /// </summary>
    public interface ICloneableNoObject : INoObject
    {
        /// <summary>
        /// 深拷贝一个新对象
        /// </summary>
        object CreateFromClone();
    }
}
