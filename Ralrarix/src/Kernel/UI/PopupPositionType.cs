namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 弹出框指针（点击点）所在的角：LeftTop 表示弹出框在点击点的右下方，RightDown 表示在左上方
    /// </summary>
    public enum PopupPositionType
    {
        LeftTop = 1,
        LeftDown = 2,
        RightTop = 3,
        RightDown = 4
    }
}
