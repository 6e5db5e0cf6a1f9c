/*
 * Names the three kinds of change made to a table object store.
 */
namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 表格对象库的操作类型
    /// </summary>
    public enum TablePersistObjectDbOperType
    {
        Add,
        Delete,
        Modify
    }
}
