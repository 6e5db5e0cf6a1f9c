/*
 * Static entry points that construct and show the input box, the selection-list dialog and the
 * container dialog, passing the caller's arguments and callbacks through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Ralrarix.Kernel.UI
{
    public class CommonDialogHelper
    {
        /// <summary>
        /// 弹出输入框
        /// </summary>
        /// <param name="title">提示信息</param>
        /// <param name="text">初始文本</param>
        /// <returns>输入结果</returns>
        public static string ShowInput(string title, string text = "")
        {
            var inputBox = new InputBox();
            inputBox.ShowText(title, text);
            // ResultText is read as soon as ShowText returns, and whatever it holds at that moment
            // is returned.
            return inputBox.ResultText;
        }

        /// <summary>
        /// 显示从列表中选择的MessageBox
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="names">被挑选的项目列表</param>
        /// <param name="callback">挑选结束回调</param>
        /// <param name="isMultiSelect">是否可以多选</param>
        /// <param name="width">框体宽度</param>
        /// <param name="height">框框高度</param>
        public static void ShowSelectList(string title, List<string> names, OnSelectNamesDelegate callback, bool isMultiSelect = false, int width = 300, int height = 400)
        
        {
            SelectListDialog.Show(title, names, callback, isMultiSelect, width, height);
        }

        /// <summary>
        /// 以框框形式显示指定的信息
        /// </summary>
        public static void ShowDialog(string title, bool isYesNo, Control contentControl, Func<CommonContainerDialog, bool> dialogClosedCallback = null)
        {
            // Show is called without waiting for a result; the outcome reaches the caller only
            // through dialogClosedCallback, which is null by default.
            var dialog = new CommonContainerDialog(title, isYesNo, contentControl, dialogClosedCallback);
            dialog.Show();
        }
    }
}
