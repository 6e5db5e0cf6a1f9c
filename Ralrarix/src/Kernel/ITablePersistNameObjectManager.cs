namespace Ralrarix.Kernel
{
    /// <summary>
    /// 表存储的带名称对象管理器
    /// <remarks>没有通过本接口的调用;实现类各自提供Load/AddObject/RemoveObject/ModifyObject</remarks>
    /// </summary>
    public interface ITablePersistNameObjectManager<T>
    {
    }
}
