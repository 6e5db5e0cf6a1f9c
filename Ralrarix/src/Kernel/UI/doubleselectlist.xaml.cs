/*
 * A WPF user control that shows two list boxes side by side: listAll holds items not yet chosen
 * and listSelection holds chosen ones. Init keeps a copy of the full item list and splits it
 * between the two boxes. Button clicks and double-clicks move names from one box to the other.
 * They read both boxes into sets, apply the move and refill both boxes through SortFill, which
 * every fill in this class goes through. Size changes give the two boxes equal width.
 */
using Ralrarix.Ext;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralrarix.Kernel.UI
{
    public partial class DoubleSelectList : UserControl
    {
        private const int MarginSize = 8;
        private const int ButtonWidth = 40;

        /// <summary>
        /// Read on every fill, so it must be set before Init for the first fill to be sorted.
        /// </summary>
        public bool IsSortItems = true;
        /// <summary>
        /// Kept so that add-all and remove-all can restore the full list whatever the boxes now
        /// hold.
        /// </summary>
        private List<string> _allItems = new List<string>();

        public DoubleSelectList(int width = 500, int height = 400)
        {
            this.InitializeComponent();
            this.Width = width;
            this.Height = height;
        }

        /// Init control
        ///   selItems: null=> fill allItems to 'all', others(empty and others)=> fill selItems to 'selection' 
        public void Init(List<string> allItems, List<string> selItems = null)
        {
            // Copied so later changes to the caller's list do not alter what add-all restores.
            _allItems = new List<string>(allItems);
            var unselItems = new List<string>();
            if (selItems == null)
            {
                unselItems.AddRange(allItems);
            }
            else
            {
                // Example: allItems [a,b,c] and selItems [b] leave listSelection with [b] and
                // listAll with [a,c].
                var selSet = new StringHashSet(selItems);
                foreach (var name in allItems)
                {
                    if (!selSet.Contains(name))
                    {
                        unselItems.Add(name);
                    }
                }
                SortFill(this.listSelection, selItems);
            }
            SortFill(this.listAll, unselItems);
        }

        /// Return: item in selection
        public List<string> GetSelection()
        {
            return ListHelper.GetAllNames(this.listSelection);
        }

        private void SortFill(ListBox list, List<string> names)
        {
            // Sorting a copy keeps the caller's list, and _allItems passed from the add-all
            // handlers, in their original order.
            var sortedNames = new List<string>(names);
            if (IsSortItems)
            {
                sortedNames.Sort();
            }
            ListHelper.Fill(list, sortedNames);
        }

        private void GetItemsInList(out StringHashSet itemsOfSel, out StringHashSet itemsOfAll)
        {
            itemsOfSel = new StringHashSet(ListHelper.GetAllNames(this.listSelection));
            itemsOfAll = new StringHashSet(ListHelper.GetAllNames(this.listAll));
        }

        
        private void buttonAddToSel_Click(object sender, RoutedEventArgs e)
        {
            // With no highlighted names, the handler returns and neither box changes.
            var sel = new StringHashSet(ListHelper.GetSelectNames(this.listAll));
            if (sel.Count <= 0)
            {
                return;
            }
            // Both boxes are rebuilt from sets, so duplicate names collapse to one.
            GetItemsInList(out StringHashSet itemsOfSel, out StringHashSet itemsOfAll);
            itemsOfSel.UnionWith(sel);
            itemsOfAll.ExceptWith(sel);
            SortFill(this.listSelection, new List<string>(itemsOfSel));
            SortFill(this.listAll, new List<string>(itemsOfAll));
        }

        private void buttonRemoveFromSel_Click(object sender, RoutedEventArgs e)
        {
            var sel = new StringHashSet(ListHelper.GetSelectNames(this.listSelection));
            if (sel.Count <= 0)
            {
                return;
            }
            GetItemsInList(out StringHashSet itemsOfSel, out StringHashSet itemsOfAll);
            itemsOfAll.UnionWith(sel);
            itemsOfSel.ExceptWith(sel);
            SortFill(this.listAll, new List<string>(itemsOfAll));
            SortFill(this.listSelection, new List<string>(itemsOfSel));
        }

        private void buttonAddAllToSel_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the current selection with the stored full list rather than merging the two
            // boxes.
            SortFill(this.listAll, new List<string>());
            SortFill(this.listSelection, _allItems);
        }

        private void buttonRemoveAllFromSel_Click(object sender, RoutedEventArgs e)
        {
            SortFill(this.listSelection, new List<string>());
            SortFill(this.listAll, _allItems);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a new width of 500 gives (500 − 40 − 32) / 2 = 214 for each box. At zero or
            // less, the last widths are kept.
            double width = (e.NewSize.Width - DoubleSelectList.ButtonWidth - MarginSize * 4) / 2;
            if (width <= 0)
            {
                return;
            }
            this.listAll.Width = width;
            this.listSelection.Width = width;
        }

        private void listAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void listSelection_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void listAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseButtonHelper.IsDoubleClick(sender, e))
            {
                // A double-click reuses the button handler, which ignores its sender and
                // arguments.
                buttonAddToSel_Click(e, new RoutedEventArgs());
            }
        }

        private void listSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseButtonHelper.IsDoubleClick(sender, e))
            {
                buttonRemoveFromSel_Click(e, new RoutedEventArgs());
            }
        }
    }
}
