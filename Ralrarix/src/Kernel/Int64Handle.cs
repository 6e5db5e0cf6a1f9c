/*
 * Stores a 64-bit handle as two unsigned 32-bit halves, which are read-only after construction.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 64位句柄类型
    /// </summary>
    public struct Int64Handle
    {
        private uint _high;
        private uint _low;

        public Int64Handle( uint high,uint low )
        {
            _high = high;
            _low = low;
        }

        public uint High { get { return _high; } }
        public uint Low { get { return _low; } }

        public override int GetHashCode()
        {
            // Summing makes the hash symmetric, so handles (1,2) and (2,1) get the same value.
            return _high.GetHashCode() + _low.GetHashCode();
        }
    }
}
