/*
 * Plain data types for a checkable list: an item with text, selection state and a brush, and event
 * arguments that carry an item's name and selection state.
 */
using System.Windows.Media;

namespace Ralrarix.Kernel.UI
{
    public class CheckListItem
    {
        public string Content { get; set; }
        public bool IsSelected { get; set; }

        public System.Windows.Media.Brush BrushObj { get; set; }

        /// <summary>
        /// A null brush is replaced by a solid black brush, so BrushObj is never null right after
        /// construction.
        /// </summary>
        public CheckListItem(string content, bool isSelected, Brush brushObj=null)
        {
            IsSelected = isSelected;
            Content = content;
            BrushObj = brushObj;
            if(BrushObj==null)
            {
                BrushObj=new SolidColorBrush(Colors.Black);
            }
        }
    }

    public class CheckListItemEventArgs : System.EventArgs
    {
        public bool IsSelected = false;
        public string Name = "";

        public CheckListItemEventArgs(string name, bool isSelected)
        {
            Name = name;
            IsSelected = isSelected;
        }
    }
}
