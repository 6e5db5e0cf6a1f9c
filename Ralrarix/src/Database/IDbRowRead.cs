/*
 * Read-only access to a row's values by field name.
 */
namespace Ralrarix.Database
{
    /// <summary>
    /// IDbRow只读类型
    /// </summary>
    public interface IDbRowRead
    {
        object this[string fieldName] { get; }
    }
}
