/*
 * Holds a caption and a check state for one list entry; ToString yields the caption, and
 * ItemObject returns the item itself, so a binding can reach the whole object.
 */
using System.Windows.Controls;

namespace Ralrarix.Kernel.UI
{
    public class CheckListBoxItem
    {
        public string Content
        {
            get;
            set;
        }
        public bool IsChecked
        {
            get;
            set;
        }

        public object ItemObject
        {
            get
            {
                return this;
            }
        }

        public CheckListBoxItem(string content, bool isChecked)
        {
            IsChecked = isChecked;
            Content = content;
        }

        public override string ToString()
        {
            return Content;
        }
    }
}
