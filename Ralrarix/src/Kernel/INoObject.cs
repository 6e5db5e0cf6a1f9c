namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带编号的对象
    /// </summary>
    public interface INoObject
    {
        int No { get; set; }
    }
}
