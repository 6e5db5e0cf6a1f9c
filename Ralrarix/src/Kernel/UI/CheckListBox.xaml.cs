/*
 * Hosts a list box of checkable items and raises ItemClicked for each checkbox click. Setting
 * Items rebinds the inner list, and the click handler reports the clicked box's content and
 * checked state.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ralrarix.Kernel.UI
{
    public partial class CheckListBox : UserControl
    {
        public event System.EventHandler<CheckListItemEventArgs> ItemClicked;

        private List<CheckListItem> _items;
        public List<CheckListItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                // Only assigning a new list refreshes the binding, since List<T> raises no change
                // notifications.
                listItems.ItemsSource = _items;
            }
        }

        public ListBox ListBoxObject
        {
            get { return listItems; }
        }

        public CheckListBox()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (ItemClicked != null)
            {
                CheckBox checkBox = (CheckBox)sender;
                // Expects Content to be a string and IsChecked to hold a value, or the cast or
                // .Value throws.
                ItemClicked(this, new CheckListItemEventArgs((string)checkBox.Content, checkBox.IsChecked.Value));
            }
        }
    }
}
