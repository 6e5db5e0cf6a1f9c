/*
 * Names the persistence formats; each member has an explicit number, so stored values depend on
 * these numbers staying fixed.
 */
namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 对象的持久化方式（以int保存在对象的config中，0为Null）
    /// </summary>
    public enum PersistType
    {
        Null = 0,
        Storage = 1,
        SimpleStorage = 2,
        Binary = 3,
        Xml = 4
    }
}
