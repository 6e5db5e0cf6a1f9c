/*
 * Wraps popup content with a close button that collapses the whole control. InitButtonParam insets
 * the content, places the button in a corner picked by the position type and fills its background.
 * The other methods show or hide the button, or align it to the left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralrarix.Kernel.UI
{
    public partial class PopupContainerControl : UserControl
    {
        public PopupContainerControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        public void SetCloseButtonVisible(bool visible)
        {
            buttonClose.Visibility = LayoutHelper.BoolToVisibility(visible);
        }

        internal void InitButtonParam(double margin, double roundCorner, Color fillColor, PopupPositionType positionType)
        {
            ContentRoot.Margin = new Thickness(margin, margin, margin, margin);
            // For example, margin 20 and roundCorner 12 give 10 + 4 = 14, and a button 8 wide
            // gives min(14, 12) = 12.
            double buttonRightOff = margin / 2.0 + roundCorner / 3.0;
            double closeButtonMargin = Math.Min(buttonRightOff, margin - buttonClose.Width);
            // The result is negative when the button is wider than the margin, so it is clamped to
            // zero.
            if (closeButtonMargin < 0)
            {
                closeButtonMargin = 0;
            }
            // LeftDown and the enum's default value put the larger offset on the left and top, and
            // every other type mirrors it to the right and bottom.
            if (positionType == PopupPositionType.LeftDown || positionType == default(PopupPositionType))
            {
                buttonClose.Margin = new Thickness(buttonRightOff, buttonRightOff / 2.0, closeButtonMargin, closeButtonMargin);
            }
            else
            {
                buttonClose.Margin = new Thickness(closeButtonMargin, closeButtonMargin, buttonRightOff, buttonRightOff / 2.0);
            }
            buttonClose.Background = new SolidColorBrush(fillColor);
        }

        public void ReverseCloseButton()
        {
            buttonClose.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        }
    }
}
