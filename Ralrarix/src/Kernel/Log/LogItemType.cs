/*
 * Change kinds valued 1, 2 and 3; each past-tense name is an alias that holds the same value.
 */
namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 日志项的修改类型（以int保存在日志表的log_type字段中）
    /// </summary>
    public enum LogItemType
    {
        Add = 1,
        Delete = 2,
        Modify = 3,

        // 同义名称
        Added = Add,
        Deleted = Delete,
        Modified = Modify
    }
}
