/*
 * Static layout and visual-tree utilities for WPF controls placed by margins: stacking one control
 * below another, fitting a height to a container, converting between bool and Visibility,
 * collecting descendants of one type to recolor them, and translating points to and from
 * main-window coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Threading;

namespace Ralrarix.Kernel.UI
{
    public class LayoutHelper
    {
        /// <summary>
        /// Reads Height rather than ActualHeight, so lastControl needs an explicit height.
        /// </summary>
        public static void ArrangeNextTop(Control lastControl, double dis, Control nextControl)
        {
            ArrangeNextTop(lastControl.Margin.Top, lastControl.Height, dis, nextControl);
        }

        /// <summary>
        /// The top becomes lastTop + lastHeight + dis, the left is kept and the right and bottom
        /// are zeroed; for example 10 + 25 + 5 gives a top of 40.
        /// </summary>
        public static void ArrangeNextTop(double lastTop, double lastHeight, double dis, Control nextControl)
        {
            nextControl.Margin = new Thickness(nextControl.Margin.Left, lastTop + lastHeight + dis, 0, 0);
        }

        /// <summary>
        /// For example a container of 100, a top of 30 and a bottom of 10 give 60; a container of
        /// 20 gives -20, clamped to 4, since WPF rejects a negative Height.
        /// </summary>
        public static void SetControlHeight(double containerHeight, Control control, double bottomMargin)
        {
            double height = containerHeight - control.Margin.Top - bottomMargin;
            height = Math.Max(4, height);
            control.Height = height;
        }

        public static void DockControl(Control control, Size size)
        {
            control.Margin = new Thickness(0, 0, 0, 0);
            control.Width = size.Width;
            control.Height = size.Height;
        }

        /// <summary>
        /// Maps false to Collapsed rather than Hidden, so the control takes no layout space;
        /// VisibilityToBool treats Hidden and Collapsed alike as false.
        /// </summary>
        public static Visibility BoolToVisibility(bool visible)
        {
            Visibility ret = Visibility.Visible;
            if (visible)
            {
                ret = Visibility.Visible;
            }
            else
            {
                ret = Visibility.Collapsed;
            }
            return ret;
        }

        public static bool VisibilityToBool(Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the visual tree depth first and adds each match before its descendants. A child
        /// that is not a FrameworkElement is skipped along with its subtree, and only elements
        /// already in the visual tree are found.
        /// </summary>
        public static List<T> GetSubControls<T>(FrameworkElement ele) where T:UIElement
        {
            List<T> ret = new List<T>();
            if (ele == null)
            {
                return ret;
            }
            int childNum = VisualTreeHelper.GetChildrenCount(ele);
            for (int i = 0; i < childNum; i++)
            {
                DependencyObject obj = VisualTreeHelper.GetChild(ele, i);
                if (obj is FrameworkElement)
                {
                    if (obj is T)
                    {
                        ret.Add(obj as T);
                    }
                    if (obj is FrameworkElement)
                    {
                        ret.AddRange(GetSubControls<T>(obj as FrameworkElement));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Each matching control gets its own new brushes.
        /// </summary>
        public static void SetSubControlStyles<T>(FrameworkElement frameElement, Color background, Color foreGround, Color border) where T : Control
        {
            List<T> subControls = LayoutHelper.GetSubControls<T>(frameElement);
            foreach (T item in subControls)
            {
                item.Background = new SolidColorBrush(background);
                item.Foreground = new SolidColorBrush(foreGround);
                item.BorderBrush = new SolidColorBrush(border);
            }
        }

       /// <summary>
       /// Adds the element's origin in main-window coordinates to the point; for example an origin
       /// of (50, 20) plus (5, 5) gives (55, 25). Only the origin's offset is used, and
       /// ToRelativeCoord subtracts it again.
       /// </summary>
       public static Point ToAbsoluteCoord(UIElement uiElement, Point ptElement)
        {
            Window mainWindow = Application.Current.MainWindow;
            Point ptElementOnWindow = uiElement.TransformToVisual(mainWindow).Transform(new Point(0, 0));
            return new Point(ptElement.X+ptElementOnWindow.X, ptElement.Y+ptElementOnWindow.Y);
        }
       public static Point ToRelativeCoord(UIElement uiElement, Point ptAbsolute)
       {
           Window mainWindow = Application.Current.MainWindow;
           Point ptElementOnWindow = uiElement.TransformToVisual(mainWindow).Transform(new Point(0, 0));
           return new Point(ptAbsolute.X - ptElementOnWindow.X, ptAbsolute.Y - ptElementOnWindow.Y);
       }
    }
}
