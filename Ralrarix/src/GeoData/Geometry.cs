/*
 * Holds one geometric feature, either a single shape given by a point list or a collection of
 * child geometries, together with its type, dimension, bounds, text, draw style and topology
 * numbers. Point data is stored as Point3 values, and the 2D view of a geometry is its X and Z
 * coordinates: UpdateFromPoint places (x, y) at (x, 0, y), and the two UpdateBounds overloads keep
 * the Rect and Box bounds in step on that basis. Each factory sets the type and dimension, then
 * calls an UpdateFromXXX method. That method replaces the bounds, resets cached data through
 * InitPoints and raises OnDataUpdated. The 2D point array and the IndexedLine2 index are built
 * lazily from the stored points, and Save and Load write and read the same field sequence,
 * recursing into child geometries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Mat;
using Ralrarix.Kernel.Storage;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// 几何图形要素
    /// </summary>
    public class Geometry : ImmutableNoObject, IGeoType, ICopyableNoObject<Geometry>, IBinaryPersist
    {
        #region 属性 

        /// <summary>
        /// Both stay None until a factory, CopyFrom or Load sets them. UpdateFromGeometryArray
        /// checks _geoType, so the type must be set before that method is called.
        /// </summary>
        private GeoType _geoType = GeoType.None;
        private GeoDimension _dimension = GeoDimension.None;

        /// <summary>
        /// Null until an UpdateFromXXX method, CopyFrom or Load sets it; UpdateFromGeometryArray
        /// never sets it for collections.
        /// </summary>
        private Point3[] _points3;
        private Geometry[] _subGeometries;

        /// <summary>
        /// Built on demand in IndexLine2 and cleared by InitPoints whenever the points change.
        /// </summary>
        private IndexedLine2 _indexLine2;

        private List<int> _topoNos;

        private DrawStyle _drawStyle;

        private Rect _bounds2;
        /// <summary>
        /// Lazy 2D copy of _points3, filled by the Points getter; InitPoints and CopyFrom reset it
        /// to null.
        /// </summary>
        private Point[] _points;

        private Box _bounds3 = new Box();

        //点数超过此值时建立索引
        private const int _largePointsCount = 1024;

        /// <summary>
        /// Invoked at the end of every UpdateFromXXX method, including those run inside Load and
        /// Transform; CopyFrom neither copies nor invokes it.
        /// </summary>
        public Action OnDataUpdated;

        public string Text = "";
        public object Tag;

        #endregion 属性

        #region 构造函数

        public Geometry()
        {
            this._geoType = GeoType.None;
            this._dimension = GeoDimension.None;
        }

        #endregion 构造函数

        #region CreateFromXXX

        /// <summary>
        /// Goes through CopyFrom, so child geometries are copied one by one while DrawStyle and Tag
        /// are shared with src.
        /// </summary>
        public static Geometry CreateFromClone(Geometry src)
        {
            Geometry result = new Geometry();
            result.CopyFrom(src);
            return result;
        }

        public static Geometry CreateFromPoint(Point point)
        {
            Geometry result = new Geometry();
            result._geoType = GeoType.Point;
            result._dimension = GeoDimension.Two;

            result.UpdateFromPoint(point);
            return result;
        }

        public static Geometry CreateFromRect(GeoType spaType, Rect bounds)
        {
            Geometry result = new Geometry();
            result._geoType = spaType;
            result._dimension = GeoDimension.Two;

            result.UpdateFromRect(bounds);

            return result;
        }

        public static Geometry CreateFromPointArray(GeoType spaType, Point[] points)
        {
            Geometry result = new Geometry();
            result._geoType = spaType;
            result._dimension = GeoDimension.Two;

            result.UpdateFromPointArray(points);
            return result;
        }

        public static Geometry CreateFromPoint3(Point3 point)
        {
            Geometry result = new Geometry();
            result._geoType = GeoType.Point;
            result._dimension = GeoDimension.Three;

            result.UpdateFromPoint3(point);
            return result;
        }

        public static Geometry CreateFromPoint3Array(GeoType spaType, Point3[] points)
        {
            Geometry result = new Geometry();
            result._geoType = spaType;
            result._dimension = GeoDimension.Three;

            result.UpdateFromPoint3Array(points);
            return result;
        }

        public static Geometry CreateFromGeometryArray(Geometry[] subGeometries)
        {
            Geometry result = new Geometry();
            result._geoType = GeoType.GeometryCollection;

            result.UpdateFromGeometryArray(subGeometries);
            return result;
        }

        /// <summary>
        /// Stores two points: the anchor and a corner estimated from the text size. The corner is
        /// (textHeight × length, textHeight), rotated by angle degrees and then offset by the
        /// anchor. Example: anchor (10, 5), height 2, text "abc", angle 0 gives a corner of (6, 2)
        /// before the offset and (16, 7) after it. The bounds come from these two points.
        /// </summary>
        public static Geometry CreateFromText(Point point, string text, double textHeight, double angle, Color color)
        {
            double width = textHeight * text.Length;
            Point textBounds = new Point(width, textHeight);
            textBounds = Matrix2.CreateRotation(Math2.ToRadians(angle)).Transform(textBounds);

            textBounds.X += point.X;
            textBounds.Y += point.Y;

            Geometry geo = Geometry.CreateFromPointArray(GeoType.Text, new List<Point>() { point, textBounds }.ToArray());
            // DrawStyleForUpdate creates the style on first use, so the text settings always have
            // an object to go into.
            var style = geo.DrawStyleForUpdate;
            style.TextHeight = (float)textHeight;
            style.TextAngle = (float)angle;
            style.TextColor = color;

            geo.Text = text;

            return geo;
        }

        #endregion CreateFromXXX

        #region 公共属性

        //绘图样式
        public DrawStyle DrawStyle
        {
            get { return _drawStyle; }
        }

        /// <summary>
        /// Returns the same DrawStyle each time and creates an empty one the first time. Use it
        /// instead of DrawStyle when writing, since DrawStyle returns null for a geometry that
        /// never had a style.
        /// </summary>
        public DrawStyle DrawStyleForUpdate
        {
            get
            {
                if (_drawStyle == null)
                {
                    _drawStyle = new DrawStyle();
                }
                return _drawStyle;
            }
        }

        //几何图形类型
        public GeoType GeoType
        {
            get { return _geoType; }
        }

        //维度
        public GeoDimension Dimension
        {
            get { return _dimension; }
        }

        //3维坐标范围
        public Box Bounds3
        {
            get { return this._bounds3; }
        }

        //2维坐标范围
        public Rect Bounds
        {
            get { return this._bounds2; }
        }

        //获取三维坐标的位置
        public Point3 Position3
        {
            get
            {
                if (_points3.Length > 0)
                {
                    return _points3[0];
                }
                return new Point3();
            }
        }

        public Point3[] Points3
        {
            get { return _points3; }
        }

        //获取二维坐标的位置
        public Point Position
        {
            get
            {
                if (_points3.Length > 0)
                {
                    // The 2D position uses X and Z of the first point, matching how
                    // UpdateFromPoint stores y in Z.
                    return new Point(_points3[0].X, _points3[0].Z);
                }
                return new Point();
            }
        }

        public Point[] Points
        {
            get
            {
                // Built once from _points3 and cached until InitPoints or CopyFrom clears it;
                // stays null while _points3 is null.
                if (this._points == null && _points3 != null)
                {
                    this._points = Point3.ToPointArray(_points3).ToArray();
                }
                return _points;
            }
        }

        public Geometry[] SubGeometries
        {
            get { return _subGeometries; }
        }

        public List<int> TopoNos
        {
            // Reading this property creates an empty list, after which Save writes an empty
            // topology list instead of marking it absent.
            get
            {
                if (_topoNos == null)
                {
                    _topoNos = new List<int>();
                }
                return _topoNos;
            }
            set
            {
                // Stores a copy, so later changes to the caller's list do not reach this geometry;
                // a null value throws from the List constructor.
                _topoNos = new List<int>(value);
            }
        }

        #endregion 公共属性

        #region 公共方法 

        private void NotifyDataUpdated()
        {
            if (OnDataUpdated != null)
            {
                OnDataUpdated();
            }
        }

        /// <summary>
        /// Example: (3, 4) is stored as Point3(3, 0, 4) with zero-size bounds at (3, 4).
        /// </summary>
        public void UpdateFromPoint(Point point)
        {
            var points = new List<Point3>();
            points.Add(new Point3(point.X, 0, point.Y));

            UpdateBounds(new Rect(point.X, point.Y, 0, 0));
            InitPoints(points);
            NotifyDataUpdated();
        }

        /// <summary>
        /// Stores the four corners from CalcRectPoints, and the bounds equal the rectangle itself.
        /// </summary>
        public void UpdateFromRect(Rect bounds)
        {
            UpdateBounds(bounds);
            InitPoints(CalcRectPoints(bounds));
            NotifyDataUpdated();
        }

        public void UpdateFromPointArray(Point[] points)
        {
            var points3 = new List<Point3>();
            points3.AddRange(Point3.FromPointArray(points));

            var bounds = Math2.CalcRange(points);

            UpdateBounds(bounds);
            InitPoints(points3);
            NotifyDataUpdated();
        }

        public void UpdateFromPoint3(Point3 point)
        {
            var points = new List<Point3>();
            points.Add(point);

            var bounds3 = new Box(point, point);

            UpdateBounds(bounds3);
            InitPoints(points);
            NotifyDataUpdated();
        }

        public void UpdateFromPoint3Array(Point3[] points)
        {
            var points3 = new List<Point3>();
            points3.AddRange(points);

            var bounds3 = Box.CalcRange(points);

            UpdateBounds(bounds3);
            InitPoints(points3);
            NotifyDataUpdated();
        }

        /// <summary>
        /// Does nothing unless the geometry is already a GeometryCollection. Only the children and
        /// the bounds change; the stored point array is left as it was.
        /// </summary>
        public void UpdateFromGeometryArray(Geometry[] subGeometries)
        {
            if (this._geoType != GeoType.GeometryCollection)
            {
                return;
            }
            _subGeometries = subGeometries.CloneArray();

            UpdateBounds(CalcSubGeometryBounds());
            NotifyDataUpdated();
        }

        /// <summary>
        /// Clearing _points and _indexLine2 is what makes the lazy getters rebuild from the new
        /// coordinates; without it they would keep describing the old shape.
        /// </summary>
        private void InitPoints(List<Point3> points)
        {
            this._points3 = points.ToArray();
            this._points = null;

            this._indexLine2 = null;
        }

        /// <summary>
        /// Builds the Rect from the X and Z ranges and drops Y. Example: Min (1, 9, 2) and Max (4,
        /// 9, 6) give Rect(1, 2, 3, 4).
        /// </summary>
        private void UpdateBounds(Box bounds)
        {
            this._bounds3 = bounds;
            this._bounds2 = new Rect(bounds.Min.X, bounds.Min.Z,
                             bounds.Max.X - bounds.Min.X,
                             bounds.Max.Z - bounds.Min.Z);
        }

        /// <summary>
        /// Builds the Box with Y fixed at 0, taking Left/Top as minimum X/Z and Right/Bottom as
        /// maximum X/Z.
        /// </summary>
        private void UpdateBounds(Rect bounds2)
        {
            this._bounds2 = bounds2;
            this._bounds3 = Box.CreateFromDouble(bounds2.Left, 0, bounds2.Top,
                bounds2.Right, 0, bounds2.Bottom);
        }

        /// <summary>
        /// Starts from child 0's Box and unions in each later non-null child; with no children the
        /// result is a new empty Box.
        /// </summary>
        private Box CalcSubGeometryBounds()
        {
            Box bounds = new Box();
            if (_subGeometries == null)
            {
                return bounds;
            }
            for (int i = 0; i < _subGeometries.Length; i++)
            {
                var geo = _subGeometries[i];
                if (geo == null)
                {
                    continue;
                }

                if (i == 0)
                {
                    bounds = geo.Bounds3;
                }
                else
                {
                    bounds = Box.Union(bounds, geo.Bounds3);
                }
            }

            return bounds;
        }

        /// <summary>
        /// Corners in the order left-top, right-top, right-bottom, left-bottom, all with Y = 0.
        /// </summary>
        private List<Point3> CalcRectPoints(Rect rect)
        {
            return new List<Point3>()
            {
                new Point3(rect.Left, 0, rect.Top),
                new Point3(rect.Right, 0, rect.Top),
                new Point3(rect.Right, 0, rect.Bottom),
                new Point3(rect.Left, 0, rect.Bottom)
            };
        }

        //获取点线对象相较起来较为复杂的二维要素
        public IndexedLine2 IndexLine2
        {
            get
            {
                if (_indexLine2 != null)
                {
                    return _indexLine2;
                }

                // Example: with 1,024 points the index stays null, while 1,025 points build it
                // from Points. Callers must handle null for smaller geometries.
                if (_points3.Length > _largePointsCount)
                {
                    _indexLine2 = new IndexedLine2(Points);
                }
                return _indexLine2;
            }
        }

        #endregion 公共方法

        #region 拷贝

        /// <summary>
        /// Copies No, text, type, dimension, bounds, topology numbers (as a new list) and points,
        /// and copies each child recursively with its own CopyFrom. Tag and DrawStyle are shared
        /// references, so a change made through DrawStyleForUpdate on one geometry shows on the
        /// other. _indexLine2 and OnDataUpdated keep whatever this object already had.
        /// </summary>
        public void CopyFrom(Geometry src)
        {
            this.No = src.No;
            this.Text = src.Text;
            this.Tag = src.Tag;

            this._geoType = src._geoType;
            this._dimension = src._dimension;

            this._bounds2 = src._bounds2;
            this._bounds3 = src._bounds3.Clone();
            this._drawStyle = src._drawStyle;
            this._topoNos = src._topoNos == null ? null : new List<int>(src._topoNos);

            this._points3 = src._points3.CloneArray();
            this._points = null;

            if (src._subGeometries != null)
            {
                List<Geometry> subGeos = new List<Geometry>();

                this._subGeometries = src._subGeometries.CloneArray();

                for (int i = 0; i < src._subGeometries.Length; i++)
                {
                    Geometry geo = new Geometry();
                    geo.CopyFrom(src._subGeometries[i]);

                    subGeos.Add(geo);
                }

                this._subGeometries = subGeos.ToArray();
            }
        }

        #endregion 拷贝

        #region 序列化
        /// <summary>
        /// 从二进制流中加载对象
        /// </summary>
        /// <param name="reader"></param>
        public void Load(GeoBinaryReader reader)
        {
            // The version byte only decides whether the topology block at the end is read;
            // versions below 1 have no such block.
            byte version = reader.ReadByte();
            No = reader.ReadInt32();

            // The type is read before any children, because ReadSubGeometries ends in
            // UpdateFromGeometryArray, which only acts on a GeometryCollection.
            this._geoType = (GeoType)reader.ReadInt32();

            this._dimension = (GeoDimension)reader.ReadByte();

            this.Text = reader.ReadString();

            bool hasDrawStyle = reader.ReadBoolean();
            if (hasDrawStyle)
            {
                this._drawStyle = ReadDrawStyle(reader);
            }

            if (this.GeoType == GeoType.GeometryCollection)
            {
                //集合元素
                this.ReadSubGeometries(reader);
            }
            else
            {//单个要素
                // Skips the Int32 that Save writes as 1 before the point data.
                reader.ReadInt32();
                // A single geometry of dimension None reads no points, just as Save writes none
                // for it. This lets the blank geometries written by MemoryGeometryStorage for
                // empty slots round-trip.
                if (_dimension == GeoDimension.Two)
                {
                    Point[] points = reader.ReadPoints();
                    this.UpdateFromPointArray(points);
                }
                else if (_dimension == GeoDimension.Three)
                {
                    Point3[] points3 = reader.ReadPoints3();
                    this.UpdateFromPoint3Array(points3);
                }
            }

            if (version >= 1)
            {
                bool hasTopoNos = reader.ReadBoolean();
                if (hasTopoNos)
                {
                    this._topoNos = new List<int>(reader.ReadInt32Array());
                }
            }
        }

        /// <summary>
        /// 写入二进制流中
        /// </summary>
        /// <param name="writer"></param>
        public void Save(GeoBinaryWriter writer)
        {
            // Always writes version 1, so the topology flag at the end is always present.
            byte version = 1;
            writer.Write(version);

            writer.Write(No);
            writer.Write((Int32)_geoType);

            writer.Write((byte)_dimension);

            writer.Write(this.Text);

            if (DrawStyle == null)
            {
                writer.Write((bool)false);
            }
            else
            {
                writer.Write((bool)true);
                WriteDrawStyle(writer, DrawStyle);
            }

            if (this.GeoType == GeoType.GeometryCollection)
            {
                //集合元素
                this.WriteSubGeometries(writer);
            }
            else
            {
                //单个要素
                writer.Write((Int32)(1));

                if (_dimension == GeoDimension.Two)
                {
                    // Only the 2D Points array is written for two-dimensional geometries, and Load
                    // rebuilds it through UpdateFromPointArray.
                    writer.Write(Points);
                }
                else if (_dimension == GeoDimension.Three)
                {
                    writer.Write(Points3);
                }
            }

            if (_topoNos == null)
            {
                writer.Write((bool)false);
            }
            else
            {
                writer.Write((bool)true);
                writer.Write(_topoNos.ToArray());
            }
        }

        /// <summary>
        /// The field order here must match WriteDrawStyle exactly. Changing one without the other
        /// breaks every stream written before the change.
        /// </summary>
        private DrawStyle ReadDrawStyle(GeoBinaryReader reader)
        {
            DrawStyle style = new DrawStyle();

            style.PenColor = reader.ReadColor();
            style.PenWidth = reader.ReadSingle();
            style.PenStyle = reader.ReadInt32();

            style.BrushColor = reader.ReadColor();
            style.BrushStyle = reader.ReadInt32();

            style.FontName = reader.ReadString();

            style.TextColor = reader.ReadColor();
            style.TextHeight = reader.ReadSingle();
            style.TextAngle = reader.ReadSingle();
            return style;
        }

        private void WriteDrawStyle(GeoBinaryWriter writer, DrawStyle style)
        {
            writer.Write(style.PenColor);
            writer.Write(style.PenWidth);
            writer.Write(style.PenStyle);

            writer.Write(style.BrushColor);
            writer.Write(style.BrushStyle);

            // A null font name is written as an empty string, so it loads back as empty rather
            // than null.
            if (string.IsNullOrEmpty(style.FontName))
            {
                writer.Write("");
            }
            else
            {
                writer.Write(style.FontName);
            }

            writer.Write(style.TextColor);
            writer.Write(style.TextHeight);
            writer.Write(style.TextAngle);
        }

        /// <summary>
        /// Writes the count first and then each child's full Save output; a null array writes a
        /// count of 0.
        /// </summary>
        private void WriteSubGeometries(GeoBinaryWriter writer)
        {
            if (this._subGeometries == null)
            {
                writer.Write(0);
                return;
            }
            writer.Write((Int32)this._subGeometries.Length);

            for (int i = 0; i < _subGeometries.Length; i++)
            {
                _subGeometries[i].Save(writer);
            }
        }

        /// <summary>
        /// Each child loads recursively. The list is then installed through
        /// UpdateFromGeometryArray, which also recomputes the bounds and raises OnDataUpdated.
        /// </summary>
        private void ReadSubGeometries(GeoBinaryReader reader)
        {
            int num = reader.ReadInt32();

            List<Geometry> list = new List<Geometry>();
            for (int i = 0; i < num; i++)
            {
                Geometry geo = new Geometry();
                geo.Load(reader);

                list.Add(geo);
            }

            this.UpdateFromGeometryArray(list.ToArray());
        }

        #endregion 序列化

        /// <summary>
        /// Returns the union of the 2D bounds of the non-null geometries. The flag named inited is
        /// true while no geometry has been seen yet. An empty list, or one holding only nulls,
        /// returns the default Rect at (0, 0) with zero size.
        /// </summary>
        public static Rect CalcBounds(List<Geometry> geometries)
        {
            Rect bounds = new Rect();

            bool inited = true;
            for (int i = 0; i < geometries.Count; i++)
            {
                var geo = geometries[i];
                if (geo == null)
                {
                    continue;
                }
                if (inited)
                {
                    bounds = geo.Bounds;
                    inited = false;
                }
                else
                {
                    bounds.Union(geo.Bounds);
                }
            }

            return bounds;
        }

        /// <summary>
        /// A collection transforms each child in place and then recomputes its bounds from them.
        /// Any other geometry is rebuilt from its transformed 2D Points through
        /// UpdateFromPointArray, and its type and dimension keep their values. A collection with an
        /// empty child array takes this second path.
        /// </summary>
        public void Transform(Matrix2 matrix)
        {
            if (this._subGeometries != null && this._subGeometries.Length > 0)
            {
                for (int i = 0; i < _subGeometries.Length; i++)
                {
                    _subGeometries[i].Transform(matrix);
                }
                this.UpdateFromGeometryArray(this._subGeometries);
                return;
            }

            var points = matrix.TransformPoints(Points);
            this.UpdateFromPointArray(points);
        }
    }
}
