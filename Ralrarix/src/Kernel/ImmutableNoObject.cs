/*
 * Base class that keeps the INoObject number in a private field behind a public getter and setter.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带编号对象的基类
    /// </summary>
    public class ImmutableNoObject : INoObject
    {
        private int _no;

        public int No
        {
            get { return _no; }
            set { _no = value; }
        }
    }
}
