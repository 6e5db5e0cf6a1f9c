/*
 * Contract for objects that overwrite their own contents from another instance of T.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 可从同类对象复制内容的对象
    /// </summary>
    public interface ICopyableNoObject<T>
    {
        void CopyFrom(T src);
    }
}
