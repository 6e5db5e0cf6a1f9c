/*
 * Models one node of a WPF tree: a name, an id, an image or colored line marker, a check state and
 * child nodes. Creating a node with its father links it and appends it to the father's SubItems,
 * which is how the tree is built. The Image, BitmapImage and LineWidth setters recompute
 * NameSepRectVisible, and GetRootItem walks the father links upward.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows;

namespace Ralrarix.Kernel.UI
{
    public class RichTreeViewItem
    {
        private RichTreeViewItem _fatherItem;
        public RichTreeViewItem FatherItem { get { return _fatherItem; } }
        public string Name { get; set; }
        public object Id { get; set; }

        private string _image = "";
        /// <summary>
        /// Whichever of Image, BitmapImage or LineWidth was set last decides NameSepRectVisible:
        /// the image setters copy ImageVisible, and the LineWidth setter copies RectVisible.
        /// </summary>
        public string Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                NameSepRectVisible = ImageVisible;
            }
        }
        private ImageSource _bitmapImage;
        public ImageSource BitmapImage
        {
            get
            {
                return _bitmapImage;
            }
            set
            {
                _bitmapImage = value;
                NameSepRectVisible = ImageVisible;
            }
        }
        public Brush FillBrush { get; set; }

        public ObservableCollection<RichTreeViewItem> SubItems { get; set; }

        private double _lineWidth;
        /// <summary>
        /// Stores five times the assigned value, so setting 2 reads back 10.
        /// </summary>
        public double LineWidth
        {
            get
            {
                return _lineWidth;
            }
            set
            {
                _lineWidth = value * 5;
                NameSepRectVisible = RectVisible;
            }
        }
        public bool IsChecked
        {
            get;
            set;
        }
        private static Visibility BoolToVisibility(bool val)
        {
            if (val)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Visible when either an image path or a bitmap is set.
        /// </summary>
        public Visibility ImageVisible
        {
            get
            {
                return BoolToVisibility((!string.IsNullOrEmpty(Image)) || BitmapImage != null);
            }
        }
        /// <summary>
        /// Visible only with a positive line width and an empty Image string; BitmapImage is not
        /// checked.
        /// </summary>
        public Visibility RectVisible
        {
            get
            {
                if (_lineWidth > 0)
                {
                    return BoolToVisibility(string.IsNullOrEmpty(Image));
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        private Visibility _nameSepRectVisible = Visibility.Collapsed;
        public Visibility NameSepRectVisible
        {
            get
            {
                return _nameSepRectVisible;
            }
            set
            {
                _nameSepRectVisible = value;
            }
        }
        private Visibility _checkVisible = Visibility.Collapsed;
        public Visibility CheckVisible
        {
            get
            {
                return _checkVisible;
            }
            set
            {
                _checkVisible = value;
            }
        }

        public RichTreeViewItemEventHandler CheckClicked { get; set; }
        public RichTreeViewItemEventHandler MouseClicked { get; set; }
        public object Tag;

        /// <summary>
        /// A null father makes a root; otherwise the new node goes to the end of the father's
        /// SubItems.
        /// </summary>
        public RichTreeViewItem(RichTreeViewItem fatherItem)
        {
            this._fatherItem = fatherItem;
            FillBrush = new SolidColorBrush(Colors.Blue);
            IsChecked = false;
            SubItems = new ObservableCollection<RichTreeViewItem>();

            if (_fatherItem != null)
            {
                _fatherItem.SubItems.Add(this);
            }
        }

        /// <summary>
        /// Starts from the father. So for A with child B with child C, both C and B return A, and
        /// the root A returns null.
        /// </summary>
        public RichTreeViewItem GetRootItem()
        {
            RichTreeViewItem ret = _fatherItem;
            while (ret != null && ret._fatherItem != null)
            {
                ret = ret._fatherItem;
            }
            return ret;
        }
    }
}
