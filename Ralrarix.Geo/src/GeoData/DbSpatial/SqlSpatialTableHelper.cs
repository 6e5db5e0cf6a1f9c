/*
 * Builds SQL Server geography filter text and field lists for feature queries, and turns result
 * rows into Feature objects. Each spatial condition (a rectangle, a polygon or a circle) becomes a
 * pair: a DECLARE/SET statement for a uniquely named geography variable, and a predicate on the
 * geometry column that uses that variable. PrepareSpatialConditionSql picks the kind of condition
 * for each SpatialCondition, concatenates the declarations, joins the predicates with OR and
 * combines the result with the caller's WHERE text using AND. Because the predicates use T-SQL
 * variables, the declarations must run in the same batch as the query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

using Ralrarix.Kernel;
using Ralrarix.Database;

namespace Ralrarix.GeoData.DbSpatial
{
    /// <summary>
    /// 处理SQLSERVER的空间类型的支持
    /// </summary>
    internal class SqlSpatialTableHelper
    {
        static object _lockObj = new object();
        static int _nextVarIndex = 0;

        private static string GetNextVarName()
        {
            lock (_lockObj)
            {
                _nextVarIndex++;
                return "@g" + _nextVarIndex.ToString();
            }
        }

        /// <summary>
        /// Builds a closed five-point ring from the corners of the rectangle.
        /// </summary>
        public static bool GetSpatialConditionSql(Rect range,out string declareString, out string whereString)
        {
            return GetSpatialConditionSql(new List<System.Windows.Point>() { 
                new System.Windows.Point(range.Left,range.Top),
                new System.Windows.Point(range.Right,range.Top),
                new System.Windows.Point(range.Right,range.Bottom),
                new System.Windows.Point(range.Left,range.Bottom),
                new System.Windows.Point(range.Left,range.Top) },out declareString,out whereString);
        }
        private static string GetSpatialDeclareString( string varName,FeatureRecord spatialObject )
        {
            return "DECLARE " + varName + " geography;"
            + "SET " + varName + " = " + spatialObject.EarthGeoObjectString + ";";
        }


        /// <summary>
        /// Needs at least 3 points. The ring is made counter-clockwise and closed because geography
        /// treats the area to the left of the ring as its interior.
        /// </summary>
        public static bool GetSpatialConditionSql(List<System.Windows.Point> points, out string declareString, out string whereString)
        {
            declareString = "";
            whereString = "";
            // Fewer than three points cannot form a polygon, so both strings stay empty and false
            // is returned.
            if (points.Count < 3)
            {
                return false;
            }
            // Works on a copy, so the caller's list is not reversed.
            List<System.Windows.Point> sortList = PolygonMath.ToCounterClockWise(points);
            // The first point is added again only when it isn't already last, so an already closed
            // input isn't closed twice.
            if (!System.Windows.Point.Equals(sortList[0],sortList[sortList.Count-1]))
            {
                sortList.Add(sortList[0]);
            }
            FeatureRecord spatialObject = FeatureRecord.CreateFromPoints(FeatureRecord.DbSpatialType.Polygon,sortList);

            string varName = GetNextVarName();
            // STIntersects returns 1 when the stored geometry touches or overlaps the polygon, so
            // features only partly inside also match.
            whereString = varName + ".STIntersects(" + FeatureTableFieldNames.GEOOBJ + ") = 1";
            declareString = GetSpatialDeclareString( varName,spatialObject);
            return true;
        }

        internal class PolygonMath
        {
            /// <summary>
            /// Shoelace formula: a negative signed area means clockwise. For example,
            /// (0,0),(0,1),(1,1),(1,0) gives -1.
            /// </summary>
            public static bool IsClockWise(List<Point> points)
            {
                double sum = 0;
                for (int i = 0; i < points.Count; i++)
                {
                    int j = (i+1) % points.Count ;
                    sum += points[i].X * points[j].Y;
                    sum -= points[i].Y * points[j].X;
                }
                // Halving doesn't change the sign; a zero sum, as for collinear points, counts as
                // not clockwise.
                sum /= 2;
                if (sum < 0)
                {
                    return true;
                }
                return false;
            }
            public static List<Point> ToClockWise(List<Point> points)
            {
                // Both conversions copy the list before reversing it, leaving the input untouched.
                List<Point> result = new List<Point>(points);
                if (!IsClockWise(result))
                {
                    result.Reverse();
                }
                return result;
            }
            public static List<Point> ToCounterClockWise(List<Point> points)
            {
                List<Point> result = new List<Point>(points);
                if (IsClockWise(result))
                {
                    result.Reverse();
                }
                return result;
            }
        }

        public static bool GetSpatialConditionSql(Point centerPoint, double radius, out string declareString, out string whereString)
        {
            declareString = "";
            whereString = "";
            //point (1 1)
            FeatureRecord spatialObject = FeatureRecord.CreateFromPoints(FeatureRecord.DbSpatialType.Point, new List<System.Windows.Point>() { centerPoint });

            string varName = GetNextVarName();
            // STDistance on geography with SRID 4326 returns metres, so radius is in metres. The
            // number uses invariant culture formatting.
            whereString = varName + ".STDistance("+FeatureTableFieldNames.GEOOBJ+") <" + radius.ToString(System.Globalization.CultureInfo.InvariantCulture);
            declareString = GetSpatialDeclareString(varName, spatialObject);
            return true;
        }
        /// <summary>
        /// The spatial conditions are ORed together, then ANDed with sqlWhere. With no conditions,
        /// the trimmed sqlWhere is returned unchanged.
        /// </summary>
        public static bool PrepareSpatialConditionSql(string sqlWhere, SpatialCondition[] spatialConditions,out string declareString, out string whereString)
        {
            declareString = "";
            whereString = "";
            if (string.IsNullOrEmpty(sqlWhere))
            {
                sqlWhere = "";
            }
            // Null or blank input becomes an empty string, so the AND step at the end is skipped.
            sqlWhere = sqlWhere.Trim();

            if (spatialConditions == null || spatialConditions.Length == 0)
            {
                // With no spatial conditions, declareString stays empty and the caller's filter is
                // used alone.
                whereString = sqlWhere;
                return true;
            }
            foreach (var feat in spatialConditions)
            {
                string tmpDeclareString = "";
                string tmpWhereString = "";
                // A radius takes precedence, and only the first point is used as the centre;
                // Points must not be null here.
                if (feat.Radius > 0 && feat.Points.Count > 0)
                {
                    GetSpatialConditionSql(feat.Points[0], feat.Radius, out tmpDeclareString, out tmpWhereString);
                }
                else if (feat.Points != null && feat.Points.Count > 0)
                {
                    GetSpatialConditionSql( feat.Points, out tmpDeclareString, out tmpWhereString);
                }
                else
                {
                    // With no points, Rect is used.
                    GetSpatialConditionSql( feat.Rect,out tmpDeclareString, out tmpWhereString);
                }
                // A condition that produced nothing, such as a polygon of fewer than three points,
                // is left out without failing the call; true is returned regardless.
                if (!string.IsNullOrEmpty(tmpDeclareString) && !string.IsNullOrEmpty(tmpWhereString))
                {
                    declareString += tmpDeclareString;
                    // For example, a polygon and a 500 metre circle give the DECLARE/SET
                    // statements for @g1 and @g2 one after the other, and their two predicates
                    // joined by OR.
                    whereString = SqlStringHelper.WhereCombineOr(whereString, tmpWhereString);
                }
            }
            if (!string.IsNullOrEmpty(sqlWhere))
            {
                whereString = SqlStringHelper.WhereCombineAnd(sqlWhere, whereString);
            }
            return true;
        }

        /// <summary>
        /// Returns the ID, topology, template and attribute columns, plus GEOOBJ converted to text
        /// as GEOOBJSTR, which the loaders read.
        /// </summary>
        public static string GeoFieldList(string[] attrFieldNames)
        {
            List<string> list = new List<string>();
            list.Add(FeatureTableFieldNames.GEONO);
            list.Add(FeatureTableFieldNames.GEOUUID);
            list.Add(FeatureTableFieldNames.GEOTOPO);
            list.Add(FeatureTableFieldNames.GEOOBJTYPE);
            if ( attrFieldNames != null)
            {
                list.AddRange(attrFieldNames);
            }
            return SqlStringHelper.FieldList(list) + "," + SqlStringHelper.ToStringFunction(FeatureTableFieldNames.GEOOBJ) + " as "+ FeatureTableFieldNames.GEOOBJSTR;
        }

        #region 转换为对象
        internal static List<Feature> ConvertToObject(DataTable dataTable, string[] attrFieldNames)
        {
            List<Feature> list = new List<Feature>();
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // Rows for which the loader returns null are dropped, so the list can be
                    // shorter than the table; a null table gives an empty list.
                    Feature spatialObject = SqlFeaturePersistHelper.Load(row, attrFieldNames);
                    if (spatialObject != null)
                    {
                        list.Add(spatialObject);
                    }
                }
            }
            return list;
        }
        internal static List<Feature> ConvertToObject(List<DataRow> dataRows, string[] attrFieldNames)
        {
            List<Feature> list = new List<Feature>();
            // Unlike the DataTable overload, a null list is not checked, so foreach throws on it.
            foreach (var row in dataRows)
            {
                Feature spatialObject = SqlFeaturePersistHelper.Load(row, attrFieldNames);
                if (spatialObject != null)
                {
                    list.Add(spatialObject);
                }
            }
            return list;
        }
        #endregion
    }
}
