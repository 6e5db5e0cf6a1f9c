namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// MIF中所有关键字
    /// </summary>
    class MifToken
    {
        #region CMD KeyWord
        /// <summary>
        /// 坐标系定义命令
        /// </summary>
        internal const string CMD_COORDSYS = "COORDSYS";

        /// <summary>
        /// 版本命令
        /// </summary>
        internal const string CMD_VERSION = "VERSION";

        /// <summary>
        /// 分隔符定义命令
        /// </summary>
        internal const string CMD_DELIMITER = "DELIMITER";

        /// <summary>
        /// 唯一性约束定义命令
        /// </summary>
        internal const string CMD_UNIQUE = "UNIQUE";

        /// <summary>
        /// 索引定义命令
        /// </summary>
        internal const string CMD_INDEX = "INDEX";

        /// <summary>
        /// 坐标变换命令
        /// </summary>
        internal const string CMD_TRANSFORM = "TRANSFORM";

        /// <summary>
        /// 字段定义开始命令
        /// </summary>
        internal const string CMD_COLUMNS = "COLUMNS";

        /// <summary>
        /// 数据开始命令
        /// </summary>
        internal const string CMD_DATA = "DATA";
        #endregion

        #region OBJ KeyWord
        /// <summary>
        /// 点。
        /// </summary>
        internal const string OBJ_POINT = "POINT";

        /// <summary>
        /// 多边形。
        /// </summary>
        internal const string OBJ_REGION = "REGION";

        /// <summary>
        /// 线。
        /// </summary>
        internal const string OBJ_LINE = "LINE";

        /// <summary>
        /// 多重线。
        /// </summary>
        internal const string OBJ_PLINE = "PLINE";

        /// <summary>
        /// 矩形。
        /// </summary>
        internal const string OBJ_RECT = "RECT";

        /// <summary>
        /// 圆角矩形。
        /// </summary>
        internal const string OBJ_ROUNDRECT = "ROUNDRECT";

        /// <summary>
        /// 圆弧。
        /// </summary>
        internal const string OBJ_ARC = "ARC";

        /// <summary>
        /// 椭圆，系统扩展
        /// </summary>
        internal const string OBJ_ELLIPSE = "ELLIPSE";

        /// <summary>
        /// 文本。
        /// </summary>
        internal const string OBJ_TEXT = "TEXT";
        /// <summary>
        /// 无效对象.
        /// </summary>
        internal const string OBJ_NONE = "NONE";
        #endregion

        #region MOD KeyWord
        /// <summary>
        /// 多折线关键字
        /// </summary>
        internal const string MOD_MULTI = "MULTIPLE";

        /// <summary>
        /// 地球坐标关键字
        /// </summary>
        internal const string MOD_EARTH = "Earth";

        /// <summary>
        /// 投影关键字
        /// </summary>
        internal const string MOD_PROJECTION = "Projection";

        /// <summary>
        /// 非地球坐标关键字
        /// </summary>
        internal const string MOD_NONEARTH = "Nonearth";

        /// <summary>
        /// 单位定义
        /// </summary>
        internal const string MOD_UNITS = "Units";

        /// <summary>
        /// 边界
        /// </summary>
        internal const string MOD_BOUND = "Bounds";

        /// <summary>
        /// 字样
        /// </summary>
        internal const string MOD_FONT = "Font";

        /// <summary>
        /// 行倍率
        /// </summary>
        internal const string MOD_SPACING = "Spacing";

        /// <summary>
        /// 对齐方式
        /// </summary>
        internal const string MOD_JUSTIFY = "Justify";

        /// <summary>
        /// 角度
        /// </summary>
        internal const string MOD_ANGLE = "Angle";

        /// <summary>
        /// 文本内容
        /// </summary>
        internal const string MOD_LABEL = "Label";
        #endregion
    }
}
