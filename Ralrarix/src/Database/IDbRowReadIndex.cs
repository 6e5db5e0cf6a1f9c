/*
 * Read-only access to a row's values by position alone.
 */
namespace Ralrarix.Database
{
    /// <summary>
    /// IDbRow类型
    /// </summary>
    public interface IDbRowReadIndex
    {
        object GetAtIndex(int index);
    }
}
