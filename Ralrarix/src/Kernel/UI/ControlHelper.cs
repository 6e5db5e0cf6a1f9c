/*
 * Static helpers for WPF TreeView and TabControl instances: expanding or checking a
 * RichTreeViewItem node and adding or removing tabs, with null or out-of-range input ignored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Ralrarix.Kernel.UI
{
    public class ControlHelper
    {
        /// <summary>
        /// UpdateLayout forces the item containers to be generated first; ContainerFromItem on the
        /// TreeView's own generator finds only top-level items, so a nested node is left unchanged.
        /// </summary>
        public static void TreeViewExpandItem(TreeView treeView, RichTreeViewItem item, bool isExpand)
        {
            if (treeView == null || item == null)
            {
                return;
            }

            treeView.UpdateLayout();
            TreeViewItem treeItem = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

            if (treeItem != null)
            {
                treeItem.IsExpanded = isExpand;
            }
        }
        /// <summary>
        /// Only the model's IsChecked flag changes; treeView serves just for the null check.
        /// </summary>
        public static void TreeViewSetItemChecked(TreeView treeView, RichTreeViewItem item, bool isChecked)
        {
            if (treeView == null || item == null)
            {
                return;
            }

            item.IsChecked = isChecked;
        }

        public static void TabControlRemoveItemAt(TabControl tabControl, int index)
        {
            if (index >= 0 && index < tabControl.Items.Count)
            {
                tabControl.Items.RemoveAt(index);
            }
        }

        public static void TabControlAddItem(TabControl tabControl, TabItem item)
        {
            tabControl.Items.Add(item);
        }
    }
}
