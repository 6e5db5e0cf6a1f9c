namespace Ralrarix.Kernel
{
    /// <summary>
    /// 长时间任务的进度监听器
    /// </summary>
    public interface ILongTaskListener
    {
        /// <summary>
        /// 进度
        /// </summary>
        void OnProgress(object sender, LongTaskEventArgs e);

        /// <summary>
        /// 结束
        /// </summary>
        void OnFinish(object sender);
    }
}
