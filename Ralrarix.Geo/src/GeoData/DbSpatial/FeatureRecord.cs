/*
 * Holds one feature in the shape stored in a spatial database table and converts it to and from
 * geometry text and Feature objects. CreateFromText parses text such as "point (1 2)" into a
 * spatial type and a list of Point3. CoordString writes the points back in uppercase
 * well-known-text form, using the same X, Z, Y coordinate order. Topology numbers travel as a
 * comma-separated string, and attributes as parallel lists of names and values. FromFeature and
 * ToFeature map between this record and a Feature, fitting the Feature's geometry types onto the
 * three spatial types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.DbSpatial
{
    internal class FeatureRecord: INoObject
    {
        public const string EARTH_SRID = "4326";
        /// <summary>
        /// None stays in place when CreateFromText does not recognize the type name, because no
        /// case assigns it.
        /// </summary>
        internal enum DbSpatialType
        {
            None = 0,
            Point = 100,
            LineString = 200,
            Polygon = 300
        }
        private int _no;
        private string _uuid = "";
        private DbSpatialType _spaType;
        public string Template = "";
        /// <summary>
        /// In geometry text the second coordinate goes to Z and the third to Y. Points2 and
        /// CreateFromPoints treat X and Z as the 2D plane.
        /// </summary>
        public List<Point3> Points = new List<Point3>();
        public List<int> TopoNos = new List<int>();
        public List<string> AttrFieldNames = new List<string>();
        public List<string> AttrFieldValues = new List<string>();
        private FeatureRecord()
        {
        }
        /// <summary>
        /// The copy gets new List instances, so adding to or removing from the clone's lists leaves
        /// the source's lists unchanged.
        /// </summary>
        public static FeatureRecord CreateFromClone(FeatureRecord other)
        {
            FeatureRecord r = new FeatureRecord();
            r._no = other._no;
            r._uuid = other._uuid;
            r._spaType = other._spaType;
            r.Template = other.Template;
            r.Points = new List<Point3>(other.Points);
            r.TopoNos = new List<int>(other.TopoNos);
            r.AttrFieldNames = new List<string>(other.AttrFieldNames);
            r.AttrFieldValues = new List<string>(other.AttrFieldValues);
            return r;
        }
        public static FeatureRecord CreateFromPoints3(DbSpatialType spaType,List<Point3> points)
        {
            FeatureRecord r = new FeatureRecord();
            r._spaType = spaType;
            r.Points = new List<Point3>(points);
            return r;
        }
        /// <summary>
        /// 2D points land in X and Z with Y set to 0, which is the inverse of Points2. For example,
        /// (5, 7) becomes Point3(5, 0, 7).
        /// </summary>
        public static FeatureRecord CreateFromPoints(DbSpatialType spaType,List<System.Windows.Point> points)
        {
            FeatureRecord r = new FeatureRecord();
            r._spaType = spaType;
            r.Points = new List<Point3>();
            foreach (var p in points)
            {
                r.Points.Add(new Point3(p.X, 0, p.Y));
            }
            return r;
        }
        /// <summary>
        /// When the text cannot be parsed, the record is still returned, with no points and spatial
        /// type None. No error reaches the caller.
        /// </summary>
        public static FeatureRecord CreateFromText(string text)
        {
            FeatureRecord r = new FeatureRecord();
            string typeName;
            List<Point3> coordData;
            if (ExtractCoordData(text, out typeName, out coordData))
            {
                r.InitFromSqlGeometry(typeName, coordData);
            }
            return r;
        }
        public void AssignId(int no,string uuid)
        {
            _no = no;
            _uuid = uuid;
        }
        public DbSpatialType SpaType
        {
            get { return _spaType; }
        }
        public int No
        {
            get { return _no; }
            set {  }
        }
        public string Uuid
        {
            get { return _uuid; }
        }
        public List<System.Windows.Point> Points2
        {
            get
            {
                List<System.Windows.Point> result = new List<System.Windows.Point>();
                foreach (var p in Points)
                {
                    result.Add(new System.Windows.Point(p.X, p.Z));
                }
                return result;
            }
        }
        /// <summary>
        /// A type name that matches no token still adds the points but leaves the spatial type
        /// unchanged, which is None for a new record.
        /// </summary>
        private void InitFromSqlGeometry(string typeName, List<Point3> points)
        {
            Points.AddRange( points );
            if (typeName == PointToken)
            {
                _spaType = DbSpatialType.Point;
            }
            else if (typeName == LineStringToken)
            {
                _spaType = DbSpatialType.LineString;
            }
            else if (typeName == PolygonToken)
            {
                _spaType = DbSpatialType.Polygon;
            }
        }
        const string PointToken = "point";
        const string LineStringToken = "linestring";
        const string PolygonToken = "polygon";
        /// <summary>
        /// Reads only the first ring: the text runs up to the first ')'. For "polygon ((1 2, 3 4))"
        /// or "polygon ( (1 2, 3 4) )" the start moves past the second '(' and the coordinates come
        /// out as "1 2, 3 4".
        /// </summary>
        private static bool ExtractCoordData(string text,out string typeName, out List<Point3> points)
        {
            typeName = "";
            points = null;
            // Lowercasing lets "POINT (1 2)" and "point (1 2)" both match the lowercase tokens.
            text = text.ToLower().Trim();
            //point (1 1)
            int idx = text.IndexOf('(');
            // An idx of 0 means nothing comes before '(', so there is no type name. An idx of -1
            // means the text has no '(' at all.
            if (idx <= 0)
            {
                return false;
            }
            typeName = text.Substring(0, idx).Trim();
            // Example: "linestring (1 2, 3 4)" gives typeName "linestring", idx 11 and idx2 20, so
            // Substring(12, 8) yields "1 2, 3 4".
            int idx2 = text.IndexOf(')');
            if (typeName == PolygonToken) // polygon
            {
                idx = text.IndexOf('(', idx + 1);
            }
            if (idx2 > 0)
            {
                points = ExtractPoints(text.Substring(idx + 1, idx2 - idx - 1));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each comma-separated part is split on single spaces. Up to three values fill X, Z and Y
        /// in that order. A value that fails to parse leaves its field at the default, and an
        /// exception keeps the points gathered so far. With two spaces, "1  2" splits into "1", ""
        /// and "2", so the 2 lands in Y.
        /// </summary>
        private static List<Point3> ExtractPoints(string coordString)
        {
            List<Point3> points = new List<Point3>();
            try
            {
                string[] ss = coordString.Split(new char[] { ',' });
                foreach (var s in ss)
                {
                    string s2 = s.Trim();
                    if (!string.IsNullOrEmpty(s2))
                    {
                        string[] ss2 = s2.Split(new char[] { ' ' });
                        Point3 p = new Point3();
                        // A fourth value or any later value is ignored.
                        int num = Math.Min(ss2.Length ,3);
                        for (int i = 0; i < num; i++)
                        {
                            double v;
                            // The invariant culture makes '.' the decimal separator on any machine
                            // locale, which matches the way PointToSqlString writes numbers.
                            if (double.TryParse(ss2[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                            {
                                switch (i)
                                {
                                    case 0:
                                        p.X = v;
                                        break;
                                    case 1:
                                        p.Z = v;
                                        break;
                                    case 2:
                                        p.Y = v;
                                        break;
                                }
                            }
                        }
                        points.Add(p);
                    }
                }
            }
            catch
            {
            }
            return points;
        }
        const char CoordSepChar = ',';
        const char PointSepChar = ' ';

        /// <summary>
        /// Writes X, Z, Y, matching the order ExtractPoints reads. The numbers use the invariant
        /// culture, so the decimal separator is always '.'.
        /// </summary>
        private static string PointToSqlString(Point3 point)
        {
            return point.X.ToString(CultureInfo.InvariantCulture) + PointSepChar + point.Z.ToString(CultureInfo.InvariantCulture) + PointSepChar + point.Y.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Joins the points with ',' and no space. For example, two points with X, Z, Y of 1, 2, 0
        /// and 3, 4, 0 give "1 2 0,3 4 0".
        /// </summary>
        private string PointsToSqlString(List<Point3> points)
        {
            string r = "";
            int num = points.Count;
            for (int i = 0; i < num; i++)
            {
                r += PointToSqlString(Points[i]);
                if (i < num - 1)
                {
                    r += CoordSepChar;
                }
            }
            return r;
        }
        /// <summary>
        /// Returns empty when there are no points, and also for type None, because no case matches.
        /// A Point uses only the first entry. A Polygon writes the single stored ring as is,
        /// without adding a closing point.
        /// </summary>
        public string CoordString
        {
            get 
            {
                if (Points == null || Points.Count <= 0)
                {
                    return "";
                }
                string text = "";
                switch (_spaType)
                {
                    case DbSpatialType.Point:   // point
                        text =  " POINT (" + PointToSqlString( Points[0]) + ')';
                        break;
                    case DbSpatialType.LineString:   //linestring
                        text = " LINESTRING (" + PointsToSqlString(Points) + ')';
                        break;
                    case DbSpatialType.Polygon:  // polygon
                        text = " POLYGON ( (" + PointsToSqlString(Points) + ") )";
                        break;
                }
                return text;
            }
        }
        /// <summary>
        /// Wraps CoordString in a SQL Server expression that yields a geography value. For example,
        /// a point gives geography::STGeomFromText(' POINT (1 2 0)',4326).
        /// </summary>
        public string EarthGeoObjectString
        {
            get
            {
                return "geography::STGeomFromText('" + CoordString + "'," + EARTH_SRID + ")";
            }
        }
        const char TopoSepChar = ',';

        /// <summary>
        /// Reading formats TopoNos, and writing replaces TopoNos with a new list parsed from the
        /// text. For example, "3,x,5" yields [3, 5].
        /// </summary>
        public string TopoString
        {
            get
            {
                return ToTopoString(TopoNos);
            }
            set
            {
                TopoNos = FromTopoString(value);
            }
        }

        /// <summary>
        /// Any GeoType other than Point and Line maps to Polygon.
        /// </summary>
        public static DbSpatialType ToDbSpatialType(GeoType geoObjectType)
        {
            switch (geoObjectType)
            {
                case GeoType.Point:
                    return DbSpatialType.Point;
                case GeoType.Line:
                    return DbSpatialType.LineString;
                default:
                    return DbSpatialType.Polygon;
            }
        }
        /// <summary>
        /// None maps to Line, so ToFeature turns a record with unrecognized geometry text into a
        /// line geometry.
        /// </summary>
        public static GeoType ToGeoObjectType(DbSpatialType dbSpatialType)
        {
            switch (dbSpatialType)
            {
                case DbSpatialType.Point:
                    return GeoType.Point;
                case DbSpatialType.LineString:
                    return GeoType.Line;
                case DbSpatialType.Polygon:
                    return GeoType.Area;
                default:
                    return GeoType.Line;
            }
        }

        /// <summary>
        /// Returns null for a null feature. Points, topology and attributes are copied into new
        /// lists, and the attributes come out of the feature's row as parallel name and value
        /// lists.
        /// </summary>
        public static FeatureRecord FromFeature(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }
            FeatureRecord record = new FeatureRecord();
            record._no   = feature.No;
            record._uuid = feature.Id;
            record._spaType = ToDbSpatialType( feature.Geometry.GeoType );
            record.Points = new List<Point3>(feature.Geometry.Points3);
            record.TopoNos = new List<int>(feature.TopoNos);
            if (feature.Attrs != null)
            {
                List<string> rowNames;
                List<string> values;
                feature.Attrs.EnumContentsString(out rowNames, out values);
                record.AttrFieldNames = new List<string>(rowNames);
                record.AttrFieldValues = new List<string>(values);
            }
            record.Template = feature.Template;
            return record;
        }
        /// <summary>
        /// Any exception while building the feature, for example from
        /// Geometry.CreateFromPoint3Array, yields null. Attrs is set only when names exist and the
        /// name and value lists have equal length.
        /// </summary>
        public static Feature ToFeature(FeatureRecord record)
        {
            if (record == null)
            {
                return null;
            }
            try
            {
                Feature feature = new Feature(Geometry.CreateFromPoint3Array(ToGeoObjectType(record.SpaType), record.Points.ToArray()));
                feature.No = record.No;
                feature.Id = record.Uuid;
                feature.TopoNos = new List<int>(record.TopoNos);
                feature.Template = record.Template;
                if ( record.AttrFieldNames.Count > 0 &&
                    record.AttrFieldNames.Count == record.AttrFieldValues.Count)	// have attr
                {
                    List<string> nameList = new List<string>();
                    List<string> valueList = new List<string>();
                    int num = record.AttrFieldNames.Count;
                    // add record object
                    for (int i = 0; i < num; i++)
                    {
                        nameList.Add( record.AttrFieldNames[i] );
                        valueList.Add( record.AttrFieldValues[i] );
                    }
                    // The row is created from the name list first, and then each value is assigned
                    // by its name.
                    feature.Attrs = new Database.DataRowEdit(nameList);
                    for (int i = 0; i < num; i++)
                    {
                        feature.Attrs[nameList[i]] = valueList[i];
                    }
                }
                return feature;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// A null feature gives a null entry, so the result always has the same length as the
        /// input. ToFeatureCollection likewise keeps nulls for records that fail to convert.
        /// </summary>
        public static FeatureRecord[] FromFeatureCollection(Feature[] features)
        {
            List<FeatureRecord> list = new List<FeatureRecord>();
            foreach (var feature in features)
            {
                FeatureRecord record = FromFeature(feature);
                list.Add(record);
            }
            return list.ToArray();
        }

        public static Feature[] ToFeatureCollection(FeatureRecord[] records)
        {
            List<Feature> list = new List<Feature>();
            foreach (var r in records)
            {
                Feature feature = ToFeature(r);
                list.Add(feature);
            }
            return list.ToArray();
        }


        /// <summary>
        /// For example, [1, 2, 3] gives "1,2,3", while null or an empty list gives "".
        /// </summary>
        public static string ToTopoString(List<int> topoNos)
        {
            if (topoNos == null || topoNos.Count <= 0)
            {
                return "";
            }
            string result = "";
            int num = topoNos.Count;
            for (int i = 0; i < num; i++)
            {
                result += topoNos[i].ToString();
                if (i < num - 1)
                {
                    result += TopoSepChar;
                }
            }
            return result;
        }
        /// <summary>
        /// Null, empty or whitespace-only text gives an empty list. int.TryParse accepts
        /// surrounding spaces, so "3, 5" yields [3, 5].
        /// </summary>
        public static List<int> FromTopoString(string value)
        {
            List<int> list = new List<int>();
            if (string.IsNullOrEmpty(value))
            {
                return list;
            }
            string trimValue = value.Trim();
            if (!string.IsNullOrEmpty(trimValue))
            {
                string[] ss = trimValue.Split(TopoSepChar);
                foreach (var s in ss)
                {
                    int topoNo;
                    if (int.TryParse(s, out topoNo))
                    {
                        list.Add(topoNo);
                    }
                }
            }
            return list;
        }
    }

}
