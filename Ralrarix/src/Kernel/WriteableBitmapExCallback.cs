namespace Ralrarix.Kernel
{
    /// <summary>
    /// 位图加载完毕回调
    /// </summary>
    public delegate void WriteableBitmapExCallback(WriteableBitmapEx bitmap);
}
