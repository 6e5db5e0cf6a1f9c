/*
 * Defines the integer codes for a geometry's dimension, its shape kind and the kind of a feature
 * set. In GeoType, standard shapes use codes 1 to 17, extended 2D shapes start at 10001 and 3D
 * shapes at 20001, and the aliases reuse existing values.
 */
namespace Ralrarix.GeoData
{
    /// <summary>
    /// 几何信息维度
    /// </summary>
    public enum GeoDimension
    {
        None = 0,
        One = 1,
        Two = 2,
        Three = 3
    }

    /// <summary>
    /// 几何信息类型
    /// </summary>
    public enum GeoType
    {
        None = 0,
        
        //2维为主，之间有包含关系
        Point=1,
        LineString=2,       
            CircularString=8,
            CompoundCurve=9,
        Polygon=3,           
            CurvePolygon=10,
        MultiPoint=4,        
        MultiLineString=5,   
        MultiPolygon=6,      
        GeometryCollection=7,
            MultiCurve=11,
                MultiSurface=12,
            Curve=13,
                Surface=14,
                    PolyhedralSurface=15,
                        Tin=16,
                            Triangle=17,
                            
        //矩形是一种polygon,所以加上一万以区别空间数据库保存
        //其它扩展的类型,以10000打头，但同样属于有效的几何类型，仅仅相对与OGC合格特例的数据类型
        Rect=10001,
        /// <summary>
        /// Ellipse has no explicit value, so it is Rect plus one, 10002; a member inserted between
        /// them would change it.
        /// </summary>
        Ellipse,
        Text=10011,
        Arrow=10101,
        SplinePoly=10201,

        //别名（与上面的类型同值）
        GeoPoint = Point,
        /// <summary>
        /// Aliases equal their targets, so a switch may not list both as separate cases.
        /// </summary>
        Line = LineString, GeoLine = LineString, GEO_LINE = LineString, Polyline = LineString,
        Area = Polygon, GEO_POLYGON = Polygon,
        GEO_ELLIPSE = Ellipse, GEO_TEXT = Text,

        //三维几何信息
        Box=20001,
        /// <summary>
        /// Ball is implicitly 20002.
        /// </summary>
        Ball,
        Plane=20101
    }

    /// <summary>
    ///地物集合类型
    /// </summary>
    public enum FeatureSetType
    {
        None = 0,
        GeoSet = 1,//空间数据集
        TopoLineSet = 20//规则数据数组
    }
}
