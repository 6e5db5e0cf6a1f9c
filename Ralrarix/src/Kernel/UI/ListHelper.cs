/*
 * Fills and queries WPF ListBox, ComboBox and ListView controls by item text. Each Fill variant
 * remembers the selected name, rebuilds the items without the excluded names, then reselects the
 * item with that name. ListItemToString gives the text used for all name matching. ListBox and
 * ComboBox are filled through ItemsSource, while ListView gets ListViewItem objects added one at a
 * time, and the removal helpers rebuild or shrink the list and move the selection to a
 * neighbouring item.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.UI
{
    public class ListHelper
    {
        public static void Fill(ListBox listBox, List<string> items)
        {
            FillExclude(listBox, items, null);
        }

        /// <summary>
        /// Null items leave the list untouched. Items.Clear runs only when no ItemsSource is set,
        /// because WPF throws when ItemsSource is assigned while Items still holds entries, and it
        /// also forbids clearing Items once ItemsSource is in use.
        /// </summary>
        public static void FillExclude(ListBox listBox, List<string> items, StringHashSet excludes)
        {
            if (items == null)
            {
                return;
            }
            string selectName = GetSelectName(listBox);
            List<string> newItems = CollectionHelper.Exclude(items, excludes);
            if (listBox.ItemsSource == null)
            {
                listBox.Items.Clear();
            }
            listBox.ItemsSource = newItems;
            SetFocus(listBox, selectName);
        }

        /// <summary>
        /// Uses a ListBoxItem's Content text, and ListViewItem derives from ListBoxItem. When that
        /// text is empty it falls back to the item's own ToString; null gives an empty string.
        /// </summary>
        private static string ListItemToString(object item)
        {
            if (item == null)
            {
                return "";
            }
            ListBoxItem listBoxItem = item as ListBoxItem;
            string name = "";
            if (listBoxItem != null)
            {
                name = listBoxItem.Content.ToString();
            }
            if (string.IsNullOrEmpty(name))
            {
                name = item.ToString();
            }
            return name;
        }


        /// <summary>
        /// Returns an empty string when nothing is selected, which the Fill methods read as no
        /// selection to restore.
        /// </summary>
        public static string GetSelectName(ListBox listBox)
        {
            if (listBox.SelectedIndex >= 0)
            {
                return ListItemToString(listBox.SelectedItem);
            }

            return "";
        }
        public static List<string> GetSelectNames(ListBox listBox)
        {
            List<string> ret = new List<string>();
            if (listBox.SelectedItems.Count > 0)
            {
                for (int i = 0; i < listBox.SelectedItems.Count; i++)
                {
                    ret.Add(ListItemToString(listBox.SelectedItems[i]));
                }
            }
            return ret;
        }

        /// <summary>
        /// Indexes come back in list order, not selection order; because matching uses equality, a
        /// selected string that appears twice yields both indexes.
        /// </summary>
        public static List<int> GetSelectIndexs(ListBox listBox)
        {
            List<int> ret = new List<int>();
            if (listBox.SelectedItems != null && listBox.SelectedItems.Count > 0)
            {
                System.Collections.Generic.HashSet<object> selectItems = new System.Collections.Generic.HashSet<object>();
                foreach (object item in listBox.SelectedItems)
                {
                    selectItems.Add(item);
                }
                for (int i = 0; i < listBox.Items.Count; i++)
                {
                    object listItem = listBox.Items[i];
                    if (selectItems.Contains(listItem))
                    {
                        ret.Add(i);
                    }
                }
            }
            return ret;
        }


        public static List<string> GetAllNames(ListBox listBox)
        {
            List<string> ret = new List<string>();
            if (listBox.Items.Count > 0)
            {
                for (int i = 0; i < listBox.Items.Count; i++)
                {
                    ret.Add(ListItemToString(listBox.Items[i]));
                }
            }
            return ret;
        }

        /// <summary>
        /// Selects only the first item whose text matches, and a miss leaves the selection as it
        /// was. UpdateLayout runs before ScrollIntoView so items just assigned are laid out.
        /// </summary>
        public static void SetFocus(ListBox listBox, string itemName)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                if (ListItemToString(listBox.Items[i]) == itemName)
                {
                    listBox.SelectedIndex = i;
                    listBox.UpdateLayout();
                    listBox.ScrollIntoView(listBox.Items[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Afterwards the item before the removed one is selected: removing index 3 selects 2, and
        /// removing index 0 selects the new first item. With nothing selected, the first item gets
        /// selected.
        /// </summary>
        public static void RemoveCurrentItem(ListBox list)
        {
            int i = list.SelectedIndex;
            if (i != -1)
            {
                // Removes through Items when the box is filled item by item; otherwise the source
                // is rebuilt without the item.
                if (list.ItemsSource != null)
                {
                    // The rebuilt source holds item texts, so any non-string items are replaced by
                    // their strings.
                    List<string> names = GetAllNames(list);
                    names.RemoveAt(i);
                    list.ItemsSource = names;
                }
                else
                {
                    list.Items.RemoveAt(i);
                }
            }
            i = System.Math.Max(0, i - 1);
            if (list.Items.Count > 0)
            {
                list.SelectedIndex = i;
            }
        }

        /// <summary>
        /// A single selected item goes through RemoveCurrentItem; several are removed by refilling
        /// the list with the selected names passed as excludes.
        /// </summary>
        public static void RemoveSelected(ListBox list)
        {
            if (list.SelectedItems.Count > 0)
            {
                if (list.SelectedItems.Count == 1)
                {
                    RemoveCurrentItem(list);
                }
                else
                {
                    List<string> oriList = GetSelectNames(list);
                    List<string> allList = GetAllNames(list);
                    FillExclude(list, allList, new StringHashSet(oriList));
                }
            }
        }

        /// <summary>
        /// selectName is read before filling. With autoKeepFocus and the old name still in items,
        /// that name is reselected; otherwise an in-range selectIndex is applied, and for example
        /// selectIndex 5 with three items is ignored. FillExcludeCombo also reselects the old name
        /// itself, so a valid selectIndex overrides that.
        /// </summary>
        public static void FillCombo(ComboBox comboBox, List<string> items, int selectIndex = -1, bool autoKeepFocus = false)
        {
            string selectName = ListHelper.GetSelectNameCombo(comboBox);

            bool changeFocus = autoKeepFocus && items.Contains(selectName);

            FillExcludeCombo(comboBox, items, null);
            if (changeFocus)
            {
                ListHelper.SetFocusCombo(comboBox, selectName);
            }
            else
            {
                if (selectIndex >= 0 && selectIndex < comboBox.Items.Count)
                {
                    comboBox.SelectedIndex = selectIndex;
                }
            }
        }

        /// <summary>
        /// Reselection compares each item's ToString and stops at the first match; an empty
        /// previous name skips it.
        /// </summary>
        public static void FillExcludeCombo(ComboBox comboBox, List<string> items, StringHashSet excludes)
        {
            if (items == null)
            {
                return;
            }
            string selectName = GetSelectNameCombo(comboBox);
            List<string> newItems = CollectionHelper.Exclude(items, excludes);
            comboBox.ItemsSource = newItems;

            if (selectName != "")
            {
                for (int i = 0; i < comboBox.Items.Count; i++)
                {
                    if (comboBox.Items[i].ToString() == selectName)
                    {
                        comboBox.SelectedIndex = i;
                        return;
                    }
                }
            }
        }


        public static string GetSelectNameCombo(ComboBox comboBox)
        {
            if (comboBox.SelectedIndex >= 0)
            {
                return comboBox.SelectedItem.ToString();
            }

            return "";
        }
        /// <summary>
        /// Returns a one-element list holding the selected item's text.
        /// </summary>
        public static List<string> GetSelectNamesCombo(ComboBox comboBox)
        {
            List<string> ret = new List<string>();
            ret.Add(comboBox.SelectedItem.ToString());
            return ret;
        }

        public static List<string> GetAllNamesCombo(ComboBox comboBox)
        {
            List<string> ret = new List<string>();
            if (comboBox.Items.Count > 0)
            {
                for (int i = 0; i < comboBox.Items.Count; i++)
                {
                    ret.Add(comboBox.Items[i].ToString());
                }
            }
            return ret;
        }

        public static void SetFocusCombo(ComboBox comboBox, string itemName)
        {
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if (comboBox.Items[i].ToString() == itemName)
                {
                    comboBox.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// ListView derives from ListBox, so these overloads are chosen only where the argument's
        /// static type is ListView.
        /// </summary>
        public static void Fill(ListView listView, string[] items)
        {
            FillExclude(listView, items, null);
        }

        /// <summary>
        /// Rebuilds the items one by one. All but the first old item are removed, the new items are
        /// appended, then that first old item goes: with [a, b, c] and new [x, y], the list becomes
        /// [a], then [a, x, y], then [x, y]. An empty list skips the last removal, and the previous
        /// selection is restored by name.
        /// </summary>
        public static void FillExclude(ListView listView, string[] items, StringHashSet excludes)
        {
            if (items == null)
            {
                return;
            }
            string selectName = GetSelectName(listView);
            bool hasHeader = (listView.Items.Count > 0);
            while (listView.Items.Count > 1)
            {
                listView.Items.RemoveAt(1);
            }
            foreach (string name in items)
            {
                if (excludes == null || !excludes.Contains(name))
                {
                    listView.Items.Add(new ListViewItem() { Content = name });
                }
            }
            if (hasHeader)
            {
                listView.Items.RemoveAt(0);
            }
            if (selectName != "")
            {
                SetFocus(listView, selectName);
            }
        }

        public static string GetSelectName(ListView listView)
        {
            if (listView.SelectedItems.Count > 0)
            {
                return ListItemToString(listView.SelectedItems[0]);
            }

            return "";
        }
        /// <summary>
        /// Unlike the ListBox overloads, these ListView queries return null rather than an empty
        /// array when nothing is selected or the list is empty.
        /// </summary>
        public static string[] GetSelectNames(ListView listView)
        {
            if (listView.SelectedItems.Count > 0)
            {
                string[] result = new string[listView.SelectedItems.Count];
                for (int i = 0; i < listView.SelectedItems.Count; i++)
                {
                    result[i] = ListItemToString(listView.SelectedItems[i]);
                }
                return result;
            }
            return null;
        }

        public static string[] GetAllNames(ListView listView)
        {
            if (listView.Items.Count > 0)
            {
                string[] result = new string[listView.Items.Count];
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    result[i] = ListItemToString(listView.Items[i]);
                }
                return result;
            }
            return null;
        }

        public static void SetFocus(ListView listView, string itemName)
        {
            for (int i = 0; i < listView.Items.Count; i++)
            {
                if (ListItemToString(listView.Items[i]) == itemName)
                {
                    listView.SelectedIndex = i;
                    listView.UpdateLayout();
                    listView.ScrollIntoView(listView.Items[i]);
                    return;
                }
            }
        }
    }
}
