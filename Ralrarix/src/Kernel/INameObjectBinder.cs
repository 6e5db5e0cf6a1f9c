namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带名称对象的绑定器(标记接口)
    /// </summary>
    public interface INameObjectBinder<T>
    {
    }
}
