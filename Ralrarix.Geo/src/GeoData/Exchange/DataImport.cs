/*
 * Builds Geometry objects from point, line, polygon, rectangle, ellipse and text records and
 * appends them to a list the caller owns. Because the class is abstract with protected helpers,
 * reading the records is left to derived classes. Every helper that adds a geometry goes through
 * commitAddGeometry, so the list grows and OnAfterImportOneGeometry fires once per added item.
 * SpaType is shared state that the point, line and area helpers only ever raise. Text styling
 * parses font and angle strings with ExtractString and m_seperator, both inherited from
 * StringParserRoot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// This class handles importing data from GIS/CAD formatted files
    /// </summary>
    public abstract class DataImport : StringParserRoot
	{
        /// <summary>
        /// Starts at 0 and is raised to 1 by points, 2 by single lines and 3 by polygons,
        /// rectangles and ellipses. No helper lowers it, so importing a line and then a point
        /// leaves it at 2.
        /// </summary>
        public int SpaType = 0;
		/// <summary>
		/// An event for long-task progress control
		/// </summary>
		public event LongTaskEventHandler LongTask;
        /// <summary>
        /// Invoked with no arguments after each geometry lands in the list, so a listener can count
        /// progress; null means no callback.
        /// </summary>
        public DelegateOnAfterImportOneGeometry OnAfterImportOneGeometry;

		/// <summary>
		/// Constructor
		/// </summary>
		public DataImport()
		{
		}

		/// <summary>
		/// Forwards the sender and arguments unchanged to LongTask subscribers and does nothing
		/// when none are attached.
		/// </summary>
		protected virtual void OnLongTask(object sender, LongTaskEventArgs e)
		{
			if(LongTask != null)
			{
				LongTask(sender, e) ;
			}
		}
        /// <summary>
        /// Appends first and calls the callback second, so the callback already sees the new item
        /// at the end of geometrySet.
        /// </summary>
        protected void commitAddGeometry(List<Geometry> geometrySet, Geometry geometry)
        {
            geometrySet.Add(geometry);
            if (OnAfterImportOneGeometry != null)
                OnAfterImportOneGeometry();

        }

        /// <summary>
        /// The text argument is not stored on the point geometry.
        /// </summary>
        protected bool AddOnePoint(List<Geometry> geometrySet, double x, double y, string text)
        {
            Geometry geometry = Geometry.CreateFromPoint(new System.Windows.Point(x, y));
            commitAddGeometry(geometrySet, geometry);
            if (this.SpaType < 1)
                this.SpaType = 1;
            return true;
        }

        protected bool AddOneLine(List<Geometry> geometrySet, List<Point> points, string text, string penAttr)
        {
            // ToArray hands CreateFromPointArray a new array, so later changes to the points list
            // don't reach the geometry.
            Geometry geometry = Geometry.CreateFromPointArray(GeoType.GEO_LINE, points.ToArray());
            commitAddGeometry(geometrySet, geometry);
            if (this.SpaType < 2)
                this.SpaType = 2;
            return true;

        }

        /// <summary>
        /// Returns an empty list for a null array, so AddOneLine gets no points rather than a null.
        /// </summary>
        private List<Point> PointArrayToList(Point[] points)
        {
            var ret = new List<Point>();
            if (points != null)
            {
                foreach (var pt in points)
                {
                    ret.Add(pt);
                }
            }
            return ret;
        }

        /// <summary>
        /// A single line is added as a plain line through AddOneLine, while two or more become one
        /// composite geometry, so the list grows by one item and the callback fires once either
        /// way. For example, three arrays give three line geometries that CreateFromGeometryArray
        /// wraps into a single entry.
        /// </summary>
        protected bool AddLineGroup(List<Geometry> geometrySet, List<Point[]> lines, string text, string penAttr)
        {
            if (lines.Count <= 1)
            {
                AddOneLine(geometrySet, PointArrayToList(lines[0]), "", penAttr);
            }
            else
            {
                List<Geometry> group = new List<Geometry>();
                for (int i = 0; i < lines.Count; i++)
                {
                    Geometry geom = Geometry.CreateFromPointArray(GeoType.GEO_LINE, lines[i]);
                    group.Add(geom);
                }
                Geometry geometry = Geometry.CreateFromGeometryArray(group.ToArray());
                commitAddGeometry(geometrySet, geometry);
            }
            return true;
        }

        /// <summary>
        /// Appends the same Geometry instance that is already last, so the list then holds two
        /// references to one object. On an empty list it returns false and adds nothing.
        /// </summary>
        protected bool AddLastGeometry(List<Geometry> geometrySet)
        {
            if (geometrySet.Count <= 0)
                return false;
            Geometry geometry = geometrySet[geometrySet.Count - 1];
            commitAddGeometry(geometrySet, geometry);
            return true;
        }

        /// <summary>
        /// The polygon is built from rings[0]. An empty ring list returns false without adding
        /// anything or touching SpaType.
        /// </summary>
        protected bool AddOnePolygon(List<Geometry> geometrySet, List<Point[]> rings, string text, string penAttr, string brushAttr)
        {
            if (rings.Count <= 0)
                return false;
            Geometry geometry = Geometry.CreateFromPointArray(GeoType.GEO_POLYGON, rings[0]);
            commitAddGeometry(geometrySet, geometry);
            if (this.SpaType < 3)
                this.SpaType = 3;
            return true;

        }

        /// <summary>
        /// Min and max reorder the corners, so llx 5 with urx 1 still gives left 1 and right 5. The
        /// ring runs bottom-left, top-left, top-right, bottom-right and repeats the first point to
        /// close itself.
        /// </summary>
        protected bool AddOneRectangle(List<Geometry> geometrySet, double llx, double lly, double urx, double ury, string text, string penAttr, string brushAttr)
        {
            List<Point[]> rings = new List<Point[]>();
            List<Point> points = new List<Point>();
            double left = Math.Min(llx, urx);
            double bottom = Math.Min(lly, ury);
            double right = Math.Max(llx, urx);
            double top = Math.Max(lly, ury);

            points.Add(new Point(left, bottom));
            points.Add(new Point(left, top));
            points.Add(new Point(right, top));
            points.Add(new Point(right, bottom));
            points.Add(new Point(left, bottom));
            rings.Add(points.ToArray());
            return AddOnePolygon(geometrySet, rings, text, penAttr, brushAttr);
        }

        protected bool AddOneEllipse(List<Geometry> geometrySet, double llx, double lly, double urx, double ury, string text, string penAttr, string brushAttr)
        {
            // The rect takes llx, lly as its origin and the coordinate differences as width and
            // height, so (1,2) to (5,8) gives a 4 by 6 rect at (1,2).
            Geometry geometry = Geometry.CreateFromRect(GeoType.GEO_ELLIPSE, new Rect(llx, lly, urx - llx, ury - lly));
            commitAddGeometry(geometrySet, geometry);
            if (this.SpaType < 3)
                this.SpaType = 3;
            return true;

        }

        /// <summary>
        /// Returns false and leaves the style untouched when fontAttr is empty; otherwise it
        /// applies the name and colour, then the angle and the height.
        /// </summary>
        protected bool AssignFontAttr(Geometry geoText, string fontAttr, string angleAttr)
        {
            if (fontAttr != "")
            {
                string fontName;
                Color fontColor;
                int fontStyle1, fontStyle2;
                ExtractFontAttr(fontAttr, out fontName, out fontColor, out fontStyle1, out fontStyle2);
                DrawStyle drawStyle = geoText.DrawStyleForUpdate;
                drawStyle.TextColor = fontColor;
                drawStyle.FontName = fontName;
                string s;
                float angle=0;
                // The first value extracted from angleAttr is discarded and the second is parsed
                // as the angle; if that value isn't a number, TryParse leaves 0.
                ExtractString(ref angleAttr, out s);
                ExtractString(ref angleAttr, out s);
                float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out angle);
                // Stored negated, so 30 in the record becomes -30.
                drawStyle.TextAngle = -angle;
                // Height is the vertical distance between the first two points, so y values 10 and
                // 2 give 8; with fewer points the height stays as it was.
                if (geoText.Points.Length >= 2)
                {
                    drawStyle.TextHeight = (float)Math.Abs(geoText.Points[0].Y - geoText.Points[1].Y);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any parse failure, including null or out-of-range text, yields 0 instead of an
        /// exception.
        /// </summary>
        private int ParseInt(string s)
        {
            int i;
            try
            {
                i = int.Parse(s);
            }
            catch
            {
                i = 0;
            }
            return i;
        }
        /// <summary>
        /// ExtractString takes the leading item off fontAttr before the rest is split by
        /// m_seperator. Field 2 is the font name, and fields 4, 5 and 6, which are read only when
        /// at least seven fields exist, are the two style numbers and an integer colour. Defaults
        /// are an empty name, black and zero styles, and the method always returns true.
        /// </summary>
        protected bool ExtractFontAttr(string fontAttr, out string fontName, out Color fontColor, out int fontStyle1, out int fontStyle2)
        {
            fontName = "";
            fontColor = Colors.Black;
            fontStyle1 = 0;
            fontStyle2 = 0;
            string s;
            ExtractString(ref fontAttr, out s);
            if (fontAttr != "")
            {
                string[] attrs = fontAttr.Split(StringParserRoot.m_seperator);
                if (attrs.Length > 2)
                {
                    fontName = attrs[2];
                }
                if (attrs.Length > 6)
                {
                    fontStyle1 = ParseInt(attrs[4]);
                    fontStyle2 = ParseInt(attrs[5]);
                    fontColor = Kernel.Helper.ColorHelper.IntToColor(ParseInt(attrs[6]));
                }
                // Alpha is forced to 255 whatever IntToColor returned, so the resulting colour is
                // opaque.
                fontColor =  Color.FromArgb(255, fontColor.R, fontColor.G, fontColor.B);
            }
            return true;
        }

        /// <summary>
        /// The string and font style are set before the geometry is committed, so the callback sees
        /// a finished text item; text does not change SpaType.
        /// </summary>
        protected bool AddOneText(List<Geometry> geometrySet, List<Point> points, string text, string fontAttr, string angleAttr)
        {
            Geometry geometry = Geometry.CreateFromPointArray(GeoType.GEO_TEXT, points.ToArray());
            geometry.Text = text;
            AssignFontAttr(geometry, fontAttr, angleAttr);
            commitAddGeometry(geometrySet, geometry);
            return true;
        }
    }
}
