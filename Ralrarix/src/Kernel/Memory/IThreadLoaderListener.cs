/*
 * Notified with the key when a loader thread starts, and with the key and loaded object when it
 * ends.
 */
namespace Ralrarix.Kernel.Memory
{
    /// <summary>
    /// 加载线程的开始与结束通知
    /// </summary>
    public interface IThreadLoaderListener<TKey, TObject>
    {
        bool OnLoaderThreadStart(TKey key);

        bool OnLoaderThreadEnd(TKey key, TObject obj);
    }
}
