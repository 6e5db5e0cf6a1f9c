namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// SHP图元类型
    /// </summary>
    public enum ShapeElemType
    {
        /// <summary>
        /// SHAPE_POINT
        /// </summary>
        point = 1,

        /// <summary>
        /// SHAPE_LINE
        /// </summary>
        polyline = 3,

        /// <summary>
        /// SHAPE_REGION
        /// </summary>
        poly = 5,

        /// <summary>
        /// SHAPE_MULTIPOINT
        /// </summary>
        multipoint = 8,


        /// <summary>
        /// Shape with measure
        /// </summary>
        pointM = 21,

        /// <summary>
        /// Shape with measure
        /// </summary>
        polylineM = 23,

        /// <summary>
        /// Shape with measure
        /// </summary>
        polyM = 25,

        /// <summary>
        /// Shape with measure
        /// </summary>
        multipointM = 28,


        /// <summary>
        /// Shape with Z
        /// </summary>
        pointZ = 11,

        /// <summary>
        /// Shape with Z
        /// </summary>
        polylineZ = 13,

        /// <summary>
        /// Shape with Z
        /// </summary>
        polyZ = 15,

        /// <summary>
        /// Shape with Z
        /// </summary>
        multipointZ = 18,

        /// <summary>
        /// Shape with Z
        /// </summary>
        multipatch = 31

    };

}
