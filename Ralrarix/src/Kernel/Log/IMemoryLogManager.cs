using System.Collections.Generic;

namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 内存中的撤销/重做日志，按检查点回退或前进
    /// </summary>
    public interface IMemoryLogManager : ILogManager
    {
        /// <summary>
        /// 加入一条日志，返回日志编号
        /// </summary>
        int PushItem(ILogItem logItem);

        /// <summary>
        /// 按检查点回退（step &gt; 0）或前进（step &lt; 0）
        /// </summary>
        bool Rollback(int step);

        /// <summary>
        /// 清除全部日志和检查点
        /// </summary>
        void Clear();

        /// <summary>
        /// 列出到当前检查点为止增加、删除、修改过的数据编号
        /// </summary>
        bool EnumUpdatedNos(out HashSet<int> addNos, out HashSet<int> deleteNos, out HashSet<int> modifyNos);
    }
}
