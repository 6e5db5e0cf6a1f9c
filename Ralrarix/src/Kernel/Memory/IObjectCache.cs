namespace Ralrarix.Kernel.Memory
{
    /// <summary>
    /// 对象缓存
    /// <remarks>没有通过本接口的调用,使用者直接用ObjectCache</remarks>
    /// </summary>
    public interface IObjectCache<TKey, TObject>
    {
    }
}
