namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 按';'分隔的路径放在树中的对象，例如 "a;b;c"
    /// </summary>
    public interface IPathObject
    {
        /// <summary>
        /// 对象路径
        /// </summary>
        string Path { get; }
    }
}
