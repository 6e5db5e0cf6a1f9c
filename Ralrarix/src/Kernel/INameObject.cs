namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带名称的对象
    /// </summary>
    public interface INameObject
    {
        string Name { get; }
    }
}
