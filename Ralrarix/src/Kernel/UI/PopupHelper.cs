/*
 * Shows one content control at a time in a popup placed at a point over a parent control,
 * optionally inside a rounded balloon whose pointed corner touches that point. ShowPopup calls
 * CalcPopPosition to pick which way the popup opens so it stays inside the parent. It then
 * rebuilds the shared popup with PreparePopup and draws the balloon outline with CreateAPath. The
 * popup and its container live in static fields, so each ShowPopup replaces whatever was shown
 * before.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// Style is read as bit flags: bit 1 draws the balloon outline and bit 2 shows the close
    /// button, so the default 3 turns on both.
    /// </summary>
    public class PopupSetting
    {
        public Color FillColor = Color.FromArgb(220, 255, 255, 128);
        public Color BorderColor = Colors.Gray;
        public double BorderThickness = 1;
        public double MarginSize = 40;
        public double RoundCorner = 12;
        public int Style = 3;
    }

    public class PopupHelper
    {
        /// <summary>
        /// Used when ShowPopup gets no setting. This one instance is shared, so changing its fields
        /// changes every later default popup.
        /// </summary>
        private static PopupSetting _defaultSetting = new PopupSetting();

        private static Popup _popup;
        private static PopupContainerControl _popContainer;

        /// <summary>
        /// ptOrg is in fatherControl's coordinates. The popup is sized from contentControl.Width
        /// and Height, so those need to be set.
        /// </summary>
        public static void ShowPopup(Control fatherControl, Point ptOrg, Control contentControl, PopupSetting setting = null)
        {
            if (contentControl == null)
            {
                return;
            }

            if (setting == null)
            {
                setting = _defaultSetting;
            }

            ptOrg.X += 2;

            try
            {
                Rect targetRect;
                PopupPositionType popupPosType;

                CalcPopPosition(fatherControl, ptOrg, contentControl, setting.MarginSize, out targetRect, out popupPosType);

                PreparePopup(setting, popupPosType);

                Point ptAbsCoord = LayoutHelper.ToAbsoluteCoord(fatherControl, new Point(targetRect.X, targetRect.Y));

                _popup.VerticalOffset = ptAbsCoord.Y;
                _popup.HorizontalOffset = ptAbsCoord.X;

                // The transparent background lets the balloon path, inserted behind the content,
                // show through.
                contentControl.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                contentControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                contentControl.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                LayoutHelper.DockControl(_popContainer, new Size(targetRect.Width, targetRect.Height));

                _popContainer.ContentRoot.Children.Clear();
                _popContainer.ContentRoot.Children.Add(contentControl);

                // Inserting at index 0 puts the outline first among LayoutRoot's children, so it
                // is drawn beneath them.
                if ((setting.Style & 1) == 1)
                {
                    var aPath = CreateAPath(targetRect.Width, targetRect.Height, setting.MarginSize,
                        setting.RoundCorner, popupPosType);
                    aPath.Fill = new SolidColorBrush(setting.FillColor);
                    aPath.Stroke = new SolidColorBrush(setting.BorderColor);
                    aPath.StrokeThickness = setting.BorderThickness;
                    _popContainer.LayoutRoot.Children.Insert(0, aPath);
                }

                if ((setting.Style & 2) == 2)
                {
                    _popContainer.SetCloseButtonVisible(true);
                }
                else
                {
                    _popContainer.SetCloseButtonVisible(false);
                }


                // ReverseCloseButton is called only for RightTop, where the balloon's pointed
                // corner is at the top right.
                if (popupPosType == PopupPositionType.RightTop)
                {
                    _popContainer.ReverseCloseButton();
                }

                _popup.IsOpen = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collapses the container but leaves the popup open. The next ShowPopup discards both and
        /// builds new ones, which start visible.
        /// </summary>
        public static void HidePopup()
        {
            if (_popContainer != null && _popContainer.Visibility == Visibility.Visible)
            {
                _popContainer.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// The size adds 2*margin+10 around the content when margin is positive. The popup opens to
        /// the right of the point if it fits before the parent's right edge, otherwise it is moved
        /// left by its width; the same test decides between down and up. Example: a parent of
        /// 800x600 with content 200x100 and margin 40 gives a 290x190 popup and limits 510 and 410.
        /// A ptOrg of (600,100) fails the x test, so x becomes 310, y stays 100 and the type is
        /// RightTop.
        /// </summary>
        private static void CalcPopPosition(Control fatherControl, Point ptOrg, Control contentControl, double marginSize,
            out Rect targetRect, out PopupPositionType popupPosType)
        {
            double targetW, targetH;

            if (marginSize > 0)
            {
                targetW = contentControl.Width + 2 * marginSize + 10;
                targetH = contentControl.Height + 2 * marginSize + 10;
            }
            else
            {
                targetW = contentControl.Width;
                targetH = contentControl.Height;
            }

            double x = ptOrg.X;
            double y = ptOrg.Y;

            double xlim = fatherControl.ActualWidth - targetW;
            double ylim = fatherControl.ActualHeight - targetH;

            if (x < xlim)
            {
                if (y < ylim)
                {
                    popupPosType = PopupPositionType.LeftTop;
                }
                else
                {
                    y -= targetH;
                    popupPosType = PopupPositionType.LeftDown;
                }
            }
            else
            {
                x -= targetW;
                if (y < ylim)
                {
                    popupPosType = PopupPositionType.RightTop;
                }
                else
                {
                    y -= targetH;
                    popupPosType = PopupPositionType.RightDown;
                }
            }

            targetRect = new Rect(x, y, targetW, targetH);
        }


        /// <summary>
        /// Closes the previous popup and clears its content, which detaches the content control
        /// from its old parent. It then creates a new Popup and container every time, since _popup
        /// is always null by the time it is tested.
        /// </summary>
        private static void PreparePopup(PopupSetting setting, PopupPositionType popupPosType)
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
                if (_popContainer != null)
                {
                    _popContainer.ContentRoot.Children.Clear();
                }
                _popup = null;
            }

            if (_popup == null)
            {
                _popup = new Popup();
                _popContainer = new PopupContainerControl();
                _popup.Child = _popContainer;
            }

            if (setting != null)
            {
                _popContainer.InitButtonParam(setting.MarginSize, setting.RoundCorner, setting.FillColor, popupPosType);
            }
        }

        private static void AppendLine(PathFigure pathFigure, Point pt)
        {
            var lineSegment = new LineSegment();
            lineSegment.Point = pt;
            pathFigure.Segments.Add(lineSegment);
        }

        /// <summary>
        /// Both radii are equal, so each arc is a quarter circle of radius roundCorner and the 45
        /// degree rotation has no visible effect. Clockwise matches the path's clockwise order on
        /// screen, so each corner bulges outward.
        /// </summary>
        private static void AppendRoundCorner(PathFigure pathFigure, Point pt, double roundCorner)
        {
            var arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.RotationAngle = 45;
            arcSegment.Point = pt;
            arcSegment.Size = new Size(roundCorner, roundCorner);
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            pathFigure.Segments.Add(arcSegment);
        }

        /// <summary>
        /// Builds the balloon outline: a rectangle inset by margin with corners rounded by
        /// roundCorner. The corner nearest the anchor (oriX, oriY) is replaced by two straight
        /// lines out to the anchor. ptArr holds the eight points where the straight edges meet the
        /// rounded corners, clockwise from the left end of the top edge.
        /// </summary>
        private static Path CreateAPath(double width, double height, double margin, double roundCorner,
            PopupPositionType popupPosType)
        {
            var path = new Path();
            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure();
            pathGeometry.Figures.Add(pathFigure);
            path.Data = pathGeometry;

            Point[] ptArr = new Point[8];
            ptArr[0] = new Point(margin + roundCorner, margin);
            ptArr[1] = new Point(width - margin - roundCorner, margin);
            ptArr[2] = new Point(width - margin, margin + roundCorner);
            ptArr[3] = new Point(width - margin, height - margin - roundCorner);
            ptArr[4] = new Point(width - margin - roundCorner, height - margin);
            ptArr[5] = new Point(margin + roundCorner, height - margin);
            ptArr[6] = new Point(margin, height - margin - roundCorner);
            ptArr[7] = new Point(margin, margin + roundCorner);

            double oriX = width;
            double oriY = height;

            // The defaults match RightDown, so any unlisted position type draws that shape.
            int begIndex = 4;

            switch (popupPosType)
            {
                case PopupPositionType.LeftTop:
                    oriX = 0;
                    oriY = 0;
                    begIndex = 0;
                    break;
                case PopupPositionType.RightTop:
                    oriX = width;
                    oriY = 0;
                    begIndex = 2;
                    break;
                case PopupPositionType.RightDown:
                    oriX = width;
                    oriY = height;
                    begIndex = 4;
                    break;
                case PopupPositionType.LeftDown:
                    oriX = 0;
                    oriY = height;
                    begIndex = 6;
                    break;
                default:
                    break;
            }

            pathFigure.StartPoint = new Point(oriX, oriY);

            // From the anchor, the loop draws a line to the first edge point and along that edge.
            // It then alternates an arc (even i) and a line (odd i) round the other three corners.
            // Example for LeftTop at 290x190, margin 40, corner 12: start (0,0), line to (52,40),
            // line to (238,40), arc to (250,52), and so on up to a line to (40,52).
            for (int i = 0; i < 8; i++)
            {
                Point pt = ptArr[(begIndex + i)%8];
                if (i < 2)
                {
                    AppendLine(pathFigure, pt);
                }
                else
                {
                    if (i%2 == 0)
                    {
                        AppendRoundCorner(pathFigure, pt, roundCorner);
                    }
                    else
                    {
                        AppendLine(pathFigure, pt);
                    }
                }
            }

            // Ends exactly at the start point, so the outline is complete even though the figure
            // is not marked closed.
            AppendLine(pathFigure, new Point(oriX, oriY));

            return path;
        }
    }
}
