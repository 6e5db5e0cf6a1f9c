/*
 * Read-write access to a row's values by field name.
 */
namespace Ralrarix.Database
{
    /// <summary>
    /// IDbRow类型
    /// </summary>
    public interface IDbRow
    {
        object this[string name] { get; set; }
    }
}
