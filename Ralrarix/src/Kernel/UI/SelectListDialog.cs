/*
 * Wraps a list box of names in a CommonContainerDialog and passes the chosen names to a callback
 * once the user confirms.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 从名称列表中挑选的对话框
    /// </summary>
    public class SelectListDialog
    {
        /// <summary>
        /// 显示挑选列表（模态），按“确定”后把选中的名称交给回调
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="names">被挑选的项目列表</param>
        /// <param name="callback">挑选结束回调</param>
        /// <param name="isMultiSelect">是否可以多选</param>
        /// <param name="width">列表宽度</param>
        /// <param name="height">列表高度</param>
        public static void Show(string title, List<string> names, OnSelectNamesDelegate callback, bool isMultiSelect, int width, int height)
        {
            var listBox = new ListBox();
            listBox.Width = width;
            listBox.Height = height;
            // Extended allows Ctrl-click and Shift-click range selection; Single allows only one
            // item.
            listBox.SelectionMode = isMultiSelect ? SelectionMode.Extended : SelectionMode.Single;
            ListHelper.Fill(listBox, names);

            var dialog = new CommonContainerDialog(title, true, listBox);
            dialog.Show();

            // The callback runs only when the dialog reports IsYes; with a null callback,
            // confirming does nothing.
            if (dialog.IsYes && callback != null)
            {
                callback(ListHelper.GetSelectNames(listBox));
            }
        }
    }
}
