/*
 * Holds a settable name that starts as an empty string rather than null, and exposes it through
 * INameObject.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带名称对象的基类
    /// </summary>
    public class NameObject : INameObject
    {
        private string _name = "";

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
