/*
 * Declares an empty task type that has only a parameterless constructor and holds no state.
 */
namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 直接加载的任务单元
    /// </summary>
    class DirectTaskUnit
    {
        public DirectTaskUnit()
        {
        }
    }
}
