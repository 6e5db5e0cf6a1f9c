/*
 * Copies an object to or from an IDbRow and exposes its key.
 */
namespace Ralrarix.Database
{
    /// <summary>
    /// 对象的持久化处理接口
    /// </summary>
    public interface IDbRowPersist
    {
        bool Save(IDbRow dbRow);
        bool Load(IDbRow dbRow);
        object GetKeyValue();
    }
}
