namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 可以被日志撤销/重做的数据集
    /// </summary>
    public interface IRevertibleDataSet<T>
    {
        /// <summary>
        /// 按编号取数据
        /// </summary>
        T GetData(int no);

        /// <summary>
        /// 撤销一次增加（删除该数据）
        /// </summary>
        void UndoAdd(T data);

        /// <summary>
        /// 撤销一次删除（重新加入该数据）
        /// </summary>
        void UndoDelete(T data);

        /// <summary>
        /// 撤销一次修改（恢复为该数据）
        /// </summary>
        void UndoModify(T data);
    }
}
