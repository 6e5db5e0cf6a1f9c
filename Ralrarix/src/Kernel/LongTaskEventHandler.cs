namespace Ralrarix.Kernel
{
    /// <summary>
    /// 长时间任务的进度事件
    /// </summary>
    public delegate void LongTaskEventHandler(object sender, LongTaskEventArgs e);
}
