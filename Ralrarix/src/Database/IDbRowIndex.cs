/*
 * Gets and sets a row's values by position instead of name.
 */
namespace Ralrarix.Database
{
    /// <summary>
    /// IDbRow类型
    /// </summary>
    public interface IDbRowIndex
    {
        object GetAtIndex(int index);

        void SetAtIndex(int index, object value);//第index个的值
    }
}
