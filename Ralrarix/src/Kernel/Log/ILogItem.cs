namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 一条可撤销/重做的日志
    /// </summary>
    public interface ILogItem : INoObject
    {
        /// <summary>
        /// 修改类型
        /// </summary>
        LogItemType LogType { get; }

        /// <summary>
        /// 被修改的数据编号
        /// </summary>
        int DataId { get; }

        /// <summary>
        /// 撤销
        /// </summary>
        void Undo();

        /// <summary>
        /// 重做
        /// </summary>
        void Redo();
    }
}
