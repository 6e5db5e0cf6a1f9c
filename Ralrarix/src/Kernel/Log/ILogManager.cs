using System.Collections.Generic;

namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 日志管理：设置检查点，列出检查点
    /// </summary>
    public interface ILogManager
    {
        /// <summary>
        /// 在当前位置设置一个检查点
        /// </summary>
        /// <returns>检查点编号</returns>
        int PushCheckMark(string name, string description);

        /// <summary>
        /// 列出所有检查点
        /// </summary>
        List<LogCheckMark> EnumCheckMarks();
    }
}
